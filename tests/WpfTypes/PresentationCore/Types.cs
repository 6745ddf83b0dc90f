// Mono has no WPF. These are the names of WPF types that the program's classes declare as fields
// or base types, so that Mono can load those classes in the tests; none of WPF is here, and making
// any of these objects throws.
using System;

namespace System.Windows.Media
{
    public abstract class Visual : DependencyObject
    {
        protected Visual()
        {
            throw new PlatformNotSupportedException("WPF does not run here");
        }
    }
}

namespace System.Windows
{
    public class UIElement : Media.Visual
    {
    }
}

namespace System.Windows.Interop
{
    public delegate IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
}
