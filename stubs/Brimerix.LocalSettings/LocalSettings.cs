// Stand-in for the maker's Brimerix.LocalSettings library: the app's settings, kept across runs
// in a file of the app's local folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Windows.Storage;

namespace Brimerix.LocalSettings
{
    public interface ILocalSettings
    {
        T Get<T>(string key, T defaultValue);
        void Set<T>(string key, T value);
    }

    public class LocalSettings : ILocalSettings
    {
        private readonly object _sync = new object();

        private static string FilePath => Path.Combine(ApplicationData.Current.LocalFolder.Path, "settings.txt");

        /// <summary>The stored value, or defaultValue when the key is missing or not a T.</summary>
        public T Get<T>(string key, T defaultValue)
        {
            lock (_sync)
            {
                if (!Read().TryGetValue(key, out string text))
                {
                    return defaultValue;
                }
                try
                {
                    return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return defaultValue;
                }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (_sync)
            {
                var values = Read();
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                var lines = new List<string>();
                foreach (var pair in values)
                {
                    lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
                }
                File.WriteAllLines(FilePath, lines);
            }
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        values[Uri.UnescapeDataString(line.Substring(0, separator))] = Uri.UnescapeDataString(line.Substring(separator + 1));
                    }
                }
            }
            return values;
        }
    }
}
