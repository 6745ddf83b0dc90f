/*
 * Decides whether an app service caller may connect by matching its caller package family name
 * against a semicolon-separated allow list, then logs the outcome and returns it.
 */
using System.Linq;
using Brimerix.UiCommon;
using Windows.ApplicationModel.AppService;

namespace Brimerix.AppService
{
    public sealed class AppServiceConnectionValidator
    {
        public static bool ValidateAppServiceConnection(
            AppServiceTriggerDetails details,
            string trustedPfnString)
        {
            var name = details.Name;
            var pfn = details.CallerPackageFamilyName;
            var trustedPfns = trustedPfnString.Split(';'); 

            // The match is exact and case-sensitive against each split entry, and entries are not
            // trimmed, so a list written as "a; b" does not match "b".
            var isPackageFamilyTrusted = trustedPfns.Contains(pfn);

            Logger.Log("Trusted PFNs=" + Logger.PII(string.Join(",", trustedPfns)) +
                $"PFN='{pfn}', Name='{name}' isValid={isPackageFamilyTrusted}");
            return isPackageFamilyTrusted;

        }
    }
}
