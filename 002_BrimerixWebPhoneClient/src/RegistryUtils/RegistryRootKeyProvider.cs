/*
 * Maps a root hive name to the matching predefined RegistryKey, and accepts only the six names
 * listed.
 */
using Microsoft.Win32;
using Brimerix.UiCommon;
using System;

namespace Brimerix.WebPhoneClient.RegistryUtils
{
    public class RegistryRootKeyProvider
    {
        public static RegistryKey GetRegistryRootKey(string rootKeyName)
        {
            // Matching is exact and case-sensitive: "CurrentUser" returns Registry.CurrentUser,
            // while "currentuser" or "HKCU" reach the default case and throw ArgumentException
            // naming the rejected value.
            switch (rootKeyName)
            {
                case "CurrentUser":
                    return Registry.CurrentUser;

                case "LocalMachine":
                    return Registry.LocalMachine;

                case "ClassesRoot":
                    return Registry.ClassesRoot;

                case "Users":
                    return Registry.Users;

                case "PerformanceData":
                    return Registry.PerformanceData;

                case "CurrentConfig":
                    return Registry.CurrentConfig;

                default:
                    throw new ArgumentException("Unexpected rootKey " + rootKeyName);
            }
        }
    }
}
