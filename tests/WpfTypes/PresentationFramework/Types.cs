// Mono has no WPF. These are the names of WPF types that the program's classes declare as fields
// or base types, so that Mono can load those classes in the tests; none of WPF is here, and making
// any of these objects throws.
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
    }

    public class Window : Controls.ContentControl
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
    }

    public class UserControl : ContentControl
    {
    }
}
