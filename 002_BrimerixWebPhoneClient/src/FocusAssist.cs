/*
 * Answers "GetState" on the "FocusAssist" channel with the current Focus Assist profile as both a
 * name and a numeric code. When the profile is PriorityOnly, it also reads the PriorityOnly
 * quiet-hours profile through the QuietHoursSettings COM object. From that it adds whether this
 * package appears among the allowed apps and whether incoming calls are let through. A GetState
 * reply is sent even after an exception, carrying whatever keys were added before the failure.
 * Other functions get no reply.
 */
using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.Swig.common;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    class FocusAssist : BaseAppServiceMessageHandler
    {
        public FocusAssist(IIpcConnectableDuplexPipe pipe)
            : base(pipe, "FocusAssist")
        {
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            // A missing key or a non-string value fails this test, so the message is dropped with
            // no reply.
            if (!message.Keys.Contains("function") || message["function"] as string != "GetState")
            {
                return;
            }

            var valueSet = new ValueSet();
            var profile = FocusAssistProfile.Error;
            try
            {
                profile = Common.getFocusAssistProfile();
                Logger.Log($"Profile is {profile}");
                valueSet.Add("Profile", profile.ToString());
                valueSet.Add("ProfileCode", (int)profile);

                if (profile == FocusAssistProfile.PriorityOnly)
                {
                    IQuietHoursSettings qhSettings = (IQuietHoursSettings)new QuietHoursSettings();

                    string profileId = "Microsoft.QuietHoursProfile.PriorityOnly";
                    IQuietHoursProfile qhProfile = qhSettings.GetProfile(profileId);

                    // Determine which apps are allowed
                    uint appsCount;
                    // The call returns one block holding appsCount pointers, each pointing to a
                    // UTF-16 AUMID string. Both the block and the strings are allocated with
                    // CoTaskMem.
                    IntPtr appArrayPtr = qhProfile.GetAllowedApps(out appsCount);
                    Logger.Log($"The '{qhProfile.GetDisplayName()}' profile (id={profileId}) allows the following app AUMIDs through:");
                    bool isAppAllowed = false;
                    for (int i = 0; i < appsCount; i++)
                    {
                        // The i-th string pointer sits at byte offset IntPtr.Size * i; for
                        // example, on 64-bit, i = 2 reads at offset 16.
                        string appAumid = System.Runtime.InteropServices.Marshal.PtrToStringUni(System.Runtime.InteropServices.Marshal.ReadIntPtr(appArrayPtr + IntPtr.Size * i));
                        // An AUMID starts with the package family name, so a prefix match finds
                        // any app entry of this package.
                        if (appAumid.StartsWith(Package.Current.Id.FamilyName))
                        {
                            Logger.Log($"{appAumid} is allowed");
                            isAppAllowed = true;
                            // Breaking only stops the logging loop. The freeing loop below still
                            // walks all appsCount entries.
                            break;
                        }
                        else
                        {
                            Logger.Log($"{Logger.PII(appAumid)} is allowed");
                        }
                    }
                    // The array and each of its strings are the caller's to free.
                    for (int i = 0; i < appsCount; i++)
                    {
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(System.Runtime.InteropServices.Marshal.ReadIntPtr(appArrayPtr + IntPtr.Size * i));
                    }
                    // The outer block is freed last, because the string pointers are read out of
                    // it first.
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(appArrayPtr);

                    // Determine if incoming calls are allowed
                    IntPtr allowIncomingCalls = qhProfile.GetSetting(QuietHoursSettingType.IncomingCalls);
                    // Only whether the returned pointer is non-null is used; the setting's
                    // contents are never read.
                    bool isCallsAllowed = allowIncomingCalls != IntPtr.Zero;
                    Logger.Log($"Allow incoming calls: {isCallsAllowed}");

                    valueSet.Add("AppAllowed", isAppAllowed);
                    valueSet.Add("CallsAllowed", isCallsAllowed);
                }
            }
            catch (Exception e)
            {
                // Logged and not rethrown, so the reply below still goes out. On PriorityOnly it
                // may then lack AppAllowed and CallsAllowed.
                Logger.Log(level_enum.Error, $"Failed to get focus assist state. Exception: {e}");
            }

            await response(valueSet);
        }
    }
}
