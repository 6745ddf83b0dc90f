/*
 * Keeps the app's theme choice in local settings under "Theme" and tells listeners when it
 * changes. SetNewTheme stores the choice and invokes ThemeChanged, and listeners then call
 * UpdateThemeForCurrentElement, which turns IsDarkMode into a dictionary path for ThemeSelector.
 * The static constructor runs before the first use of any static member and writes back the stored
 * value, or "Light" when none is stored.
 */
using Brimerix.UiCommon;
using Brimerix.Os;
using Brimerix.Patterns;
using Brimerix.LocalSettings;
using System;
using System.Windows;
using Windows.UI.ViewManagement;

namespace Brimerix.WebPhoneClient.UI
{
    public class ThemeChanger
    {
        public static Action ThemeChanged;

        private static readonly string DARK_THEME_PATH = "/Resources/AppResourceDictionaryDark.xaml";
        private static readonly string LIGHT_THEME_PATH = "/Resources/AppResourceDictionaryLight.xaml";
        private static readonly string THEME_KEY = "Theme";

        public static bool IsDarkMode
        {
            get
            {
                string selectedTheme = Settings.Get<string>(THEME_KEY, "Light");

                switch (selectedTheme)
                {
                    case "Dark":
                        return true;
                    case "Light":
                        return false;
                    // Any stored value other than "Dark" or "Light" follows the Windows setting,
                    // which is read fresh on every call.
                    default: // Default or System
                        return IsDarkTheme();
                }
            }
        }

        private static ILocalSettings Settings => Singleton<LocalSettings.LocalSettings>.Instance;

        static ThemeChanger() {
            Logger.LogFunction();
            SetNewTheme(Settings.Get<string>(THEME_KEY, "Light"));
        }

        public static void SetNewTheme(string newTheme) {
            Logger.Log($"newTheme={newTheme}");

            Settings.Set(THEME_KEY, newTheme);
            ThemeChanged?.Invoke();
        }

        public static void UpdateThemeForCurrentElement(DependencyObject obj) {
            // The Uri is stored as an attached property on the element, and ThemeSelector's change
            // callback does the dictionary swap.
            ThemeSelector.SetCurrentThemeDictionary(obj, GetThemeUri());
        }

        private static Uri GetThemeUri()
        {
            return new Uri(IsDarkMode ? DARK_THEME_PATH : LIGHT_THEME_PATH, UriKind.Relative);
        }

        private static bool IsDarkTheme()
        {
            var settings = new UISettings();
            var clr = settings.GetColorValue(UIColorType.Foreground);
            Logger.Log($"clr={clr}");
            // Windows draws light text in its dark mode.
            return !UiUtils.IsDarkColor(clr.R, clr.G, clr.B);
        }
    }
}
