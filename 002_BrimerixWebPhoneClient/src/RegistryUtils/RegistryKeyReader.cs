using Brimerix.UiCommon;
using Windows.Foundation.Collections;
using System.Linq;
using Microsoft.Win32;
using Windows.ApplicationModel;

namespace Brimerix.WebPhoneClient.RegistryUtils
{
    public class RegistryKeyReader
    {
        public static ValueSet GetSubKeyData(RegistryKey parent, string keyPath)
        {
            Logger.Log("keyPath=" + Logger.PII(keyPath));

            var registrykey = parent.OpenSubKey(keyPath);
            var subKeyData = ExtractKeyData(registrykey);
            registrykey?.Close();

            return subKeyData;
        }

        static ValueSet ExtractKeyData(RegistryKey key)
        {
            if (key == null)
            {
                Logger.LogWarning("Warning: Key does not exist");
                return null;
            }
            
            ValueSet registryData = new ValueSet();
            foreach (var valueName in key.GetValueNames())
            {
                string value = key.GetValue(valueName).ToString();
                Logger.Log("Adding pair (" + Logger.PII(valueName) + ", "  + Logger.PII(value) + ")");
                registryData.Add(valueName, value);
            }

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                Logger.Log("Recursively getting the data from subkey=" + Logger.PII(subKeyName));
                var subKeyDadta = GetSubKeyData(key, subKeyName);
                registryData.Add(subKeyName, subKeyDadta);
            }
            return registryData;
        }
    }
}
