using System;
using System.Runtime.InteropServices;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Windows' Focus Assist (quiet hours) settings server, an undocumented COM class that
    /// FocusAssist reads the priority-only profile from.
    /// </summary>
    [ComImport]
    [Guid("f53321fa-34f8-4b7f-b9a3-361877cb94cf")]
    internal class QuietHoursSettings
    {
    }

    /// <summary>
    /// The settings' interface up to GetProfile; the methods keep the order of its vtable.
    /// </summary>
    [ComImport]
    [Guid("6bff4732-81ec-4ffb-ae67-b6c1bc29631f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQuietHoursSettings
    {
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetUserSelectedProfile();

        void PutUserSelectedProfile([MarshalAs(UnmanagedType.LPWStr)] string profileId);

        IQuietHoursProfile GetProfile([MarshalAs(UnmanagedType.LPWStr)] string profileId);
    }

    /// <summary>
    /// A Focus Assist profile up to GetAllowedApps; the methods keep the order of its vtable.
    /// GetAllowedApps gives a CoTaskMem array of count wide-string pointers.
    /// </summary>
    [ComImport]
    [Guid("e813fe81-62b6-417d-b951-9d2e08486ac1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQuietHoursProfile
    {
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetDisplayName();

        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetProfileId();

        IntPtr GetSetting(QuietHoursSettingType setting);

        void PutSetting(QuietHoursSettingType setting, int value);

        [return: MarshalAs(UnmanagedType.Bool)]
        bool GetIsCustomizable();

        IntPtr GetAllowedContacts(out uint count);

        void AddAllowedContact([MarshalAs(UnmanagedType.LPWStr)] string contact);

        void RemoveAllowedContact([MarshalAs(UnmanagedType.LPWStr)] string contact);

        IntPtr GetAllowedApps(out uint count);
    }

    /// <summary>
    /// The setting of a profile that GetSetting reads. Windows does not document the numbers.
    /// </summary>
    internal enum QuietHoursSettingType
    {
        IncomingCalls = 0
    }
}
