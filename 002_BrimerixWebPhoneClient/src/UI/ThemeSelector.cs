/*
 * Swaps an element's theme resources through the CurrentThemeDictionary attached property. Setting
 * the property on a FrameworkElement loads a ResourceDictionary from the Uri and makes it the
 * element's only merged dictionary. On any other object the value is stored but not applied.
 */
using System;
using System.Linq;
using System.Windows;


namespace Brimerix.WebPhoneClient.UI
{
    public class ThemeSelector : DependencyObject
    {
        public static readonly DependencyProperty CurrentThemeDictionaryProperty =
             DependencyProperty.RegisterAttached("CurrentThemeDictionary", typeof(Uri), typeof(ThemeSelector)
             , new UIPropertyMetadata(null, CurrentThemeDictionaryChanged));
        public static Uri GetCurrentThemeDictionary(DependencyObject obj) {
            return (Uri)obj.GetValue(CurrentThemeDictionaryProperty);
        }
        public static void SetCurrentThemeDictionary(DependencyObject obj, Uri value) {
            obj.SetValue(CurrentThemeDictionaryProperty, value);
        }
        private static void CurrentThemeDictionaryChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (obj is FrameworkElement) {
                ApplyTheme(obj as FrameworkElement, GetCurrentThemeDictionary(obj));
            }
        }
        private static void ApplyTheme(FrameworkElement targetElement, Uri dictionaryUri) {
            if (targetElement == null) {
                return;
            }

            ResourceDictionary newResource = null;

            if (dictionaryUri != null) {
                newResource = new ResourceDictionary();
                newResource.Source = dictionaryUri;
                // Inserting before removing keeps a theme dictionary merged at every step: with
                // merged [Light], setting Dark gives [Dark, Light] and then [Dark].
                targetElement.Resources.MergedDictionaries.Insert(0, newResource);
            }

            // The list is a snapshot because removing from MergedDictionaries while enumerating it
            // would fail. With a null Uri nothing is inserted, so every merged dictionary is
            // removed.
            var old = targetElement.Resources.MergedDictionaries
                .OfType<ResourceDictionary>()
                .Select(dictionary => dictionary)
                .ToList();

            foreach (var item in old) {
                if (newResource != item) {
                    targetElement.Resources.MergedDictionaries.Remove(item);
                }
            }
        }
    }
}
