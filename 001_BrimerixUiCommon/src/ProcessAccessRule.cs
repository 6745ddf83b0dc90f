/*
 * Wraps an access-control rule whose mask is a ProcessAccessRights value. The constructor casts
 * the rights to the integer mask that the base AccessRule stores, and ProcessAccessRights casts
 * that mask back, so the value round-trips unchanged.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brimerix.UiCommon
{
    public class ProcessAccessRule : AccessRule
    {
        public ProcessAccessRule(IdentityReference identityReference, ProcessAccessRights accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
            : base(identityReference, (int)accessMask, isInherited, inheritanceFlags, propagationFlags, type)
        {
        }

        public ProcessAccessRights ProcessAccessRights
        {
            get
            {
                return (ProcessAccessRights)base.AccessMask;
            }
        }
    }
}
