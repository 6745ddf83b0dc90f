/*
 * Reads a registry key and everything below it into a tree of ValueSets. GetSubKeyData opens the
 * named child read-only, hands it to ExtractKeyData and disposes it afterwards. ExtractKeyData
 * adds each value and then calls back into GetSubKeyData for each subkey, so the two methods
 * recurse down the whole key.
 */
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

            using (var registrykey = parent.OpenSubKey(keyPath))
            {
                return ExtractKeyData(registrykey);
            }
        }

        static ValueSet ExtractKeyData(RegistryKey key)
        {
            // OpenSubKey returns null for a key that does not exist, and that null is passed up as
            // the result.
            if (key == null)
            {
                Logger.LogWarning("Warning: Key does not exist");
                return null;
            }
            
            ValueSet registryData = new ValueSet();
            foreach (var valueName in key.GetValueNames())
            {
                // Binary and multi-string data are kept as their arrays; any other value as its text.
                object data = key.GetValue(valueName);
                // For example, a DWORD of 5 is stored as the string "5".
                object value = data is byte[] || data is string[] ? data : data.ToString();
                Logger.Log("Adding pair (" + Logger.PII(valueName) + ", "  + Logger.PII(value) + ")");
                registryData.Add(valueName, value);
            }

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                Logger.Log("Recursively getting the data from subkey=" + Logger.PII(subKeyName));
                var subKeyData = GetSubKeyData(key, subKeyName);
                registryData.Add(subKeyName, subKeyData);
            }
            return registryData;
        }
    }
}
