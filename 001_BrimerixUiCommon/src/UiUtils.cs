/*
 * Small WPF helpers: a brightness test on RGB bytes, and a check of whether the focused element of
 * the active window lies within a given control's logical tree.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Brimerix.UiCommon
{
    public class UiUtils
    {
        /// <summary>
        /// True for a colour whose perceived brightness is at most the middle of the range.
        /// </summary>
        public static bool IsDarkColor(byte r, byte g, byte b)
        {
            // The weights 5, 2 and 1 for green, red and blue sum to 8, so the weighted sum is
            // compared with 8 times the midpoint 128. For example, pure green (0,255,0) gives
            // 1275, which is not dark.
            return (5 * g + 2 * r + b) <= 8 * 128;
        }

        public static bool IsAnyChildControlFocused(DependencyObject control)
        {
            // SingleOrDefault throws if more than one window reports IsActive; when no window is
            // active, the method returns false.
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            if (window == null)
            {
                return false;
            }

            var focusedElement = FocusManager.GetFocusedElement(window) as DependencyObject;

            var childControls = GetAllChildControls(control);

            foreach (var childControl in childControls)
            {
                if (childControl == focusedElement)
                {
                    return true;
                }
            }
            return false;
        }

        private static List<DependencyObject> GetAllChildControls(DependencyObject parent)
        {
            var result = new List<DependencyObject>();

            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject)
                {
                    var depChild = child as DependencyObject;
                    result.Add(depChild);

                    result.AddRange(GetAllChildControls(depChild));
                }
            }

            return result;
        }
    }
}
