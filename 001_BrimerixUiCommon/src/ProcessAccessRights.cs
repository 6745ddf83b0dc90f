using System;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// The Win32 access rights of a process object.
    /// </summary>
    [Flags]
    public enum ProcessAccessRights : int
    {
        Terminate = 0x1,
        CreateThread = 0x2,
        SetSessionId = 0x4,
        VmOperation = 0x8,
        VmRead = 0x10,
        VmWrite = 0x20,
        DupHandle = 0x40,
        CreateProcess = 0x80,
        SetQuota = 0x100,
        SetInformation = 0x200,
        QueryInformation = 0x400,
        SuspendResume = 0x800,
        QueryLimitedInformation = 0x1000,
        Delete = 0x10000,
        ReadControl = 0x20000,
        WriteDac = 0x40000,
        WriteOwner = 0x80000,
        StandardRightsRequired = 0xF0000,
        Synchronize = 0x100000,
        AllAccess = StandardRightsRequired | Synchronize | 0xFFFF
    }
}
