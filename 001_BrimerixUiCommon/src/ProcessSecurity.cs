using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// The access control list of a process object, read from and saved to its handle.
    /// </summary>
    public class ProcessSecurity : NativeObjectSecurity
    {
        public ProcessSecurity(SafeHandle processHandle)
            : base(false, ResourceType.KernelObject, processHandle, AccessControlSections.Access)
        {
        }

        /// <summary>
        /// True where Windows' access control and code signing are not there to apply (another
        /// operating system); callers then count the check as passed.
        /// </summary>
        public static bool SkipSecurity(string what)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return false;
            }
            Logger.Log(level_enum.Warning, "skipping " + what);
            return true;
        }

        public static bool IsElevated
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        public override Type AccessRightType => typeof(ProcessAccessRights);

        public override Type AccessRuleType => typeof(ProcessAccessRule);

        public override Type AuditRuleType => throw new NotSupportedException();

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
        {
            return new ProcessAccessRule(identityReference, (ProcessAccessRights)accessMask, isInherited, inheritanceFlags, propagationFlags, type);
        }

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            throw new NotSupportedException();
        }

        public void AddAccessRule(ProcessAccessRule rule)
        {
            base.AddAccessRule(rule);
        }

        public void SaveChanges(SafeHandle processHandle)
        {
            Persist(processHandle, AccessControlSections.Access);
        }
    }
}
