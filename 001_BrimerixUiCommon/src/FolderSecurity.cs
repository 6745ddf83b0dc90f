/*
 * Reports whether the current user is kept from writing to a folder, and returns true when
 * ProcessSecurity.SkipSecurity bypasses the check. It reads the folder's explicit and inherited
 * access rules and keeps only those that grant Write or AppendData. It then tests each rule's
 * identity against the current Windows principal's roles.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brimerix.UiCommon
{
    public class FolderSecurity
    {
        private static readonly string TAG = typeof(FolderSecurity).Name;

        public static bool IsProtected(string path)
        {
            if (ProcessSecurity.SkipSecurity("check whether '" + path + "' is protected"))
            {
                return true;
            }
            WindowsPrincipal user = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            AuthorizationRuleCollection acl = Directory.GetAccessControl(path, AccessControlSections.Access).GetAccessRules(true, true, typeof(SecurityIdentifier));
            bool isAllow = false;
            // A matching Deny rule returns true at once. Otherwise the folder counts as protected
            // only when no matching Allow rule was seen, e.g. write rules only for groups the user
            // is not in yield true.
            foreach (FileSystemAccessRule rule in acl)
            {
                if (((FileSystemRights.Write | FileSystemRights.AppendData) & rule.FileSystemRights) != 0)
                {
                    bool appliesToUser = false;
                    // Identities in SID string form are tested as SIDs; any other identity is
                    // tested by name.
                    if (rule.IdentityReference.Value.StartsWith("S-1-"))
                    {
                        var sid = new SecurityIdentifier(rule.IdentityReference.Value);
                        appliesToUser = user.IsInRole(sid);
                    }
                    else
                    {
                        appliesToUser = user.IsInRole(rule.IdentityReference.Value);
                    }
                    if (appliesToUser)
                    {
                        if (rule.AccessControlType == AccessControlType.Allow)
                            isAllow = true;
                        else if (rule.AccessControlType == AccessControlType.Deny)
                            return true;
                    }
                }
            }
            if (!isAllow)
                return true;

            return false;
        }

    }

}
