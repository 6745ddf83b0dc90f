// Stand-in for Windows' own UI settings (Windows.UI.ViewManagement.UISettings, WinRT): the
// system's colours, here those of Windows' light theme.
namespace Windows.UI
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
}

namespace Windows.UI.ViewManagement
{
    public enum UIColorType
    {
        Background,
        Foreground,
        AccentDark3,
        AccentDark2,
        AccentDark1,
        Accent,
        AccentLight1,
        AccentLight2,
        AccentLight3,
        Complement
    }

    public sealed class UISettings
    {
        public Color GetColorValue(UIColorType desiredColor)
        {
            // Fixed light-theme colours; Windows returns the user's own settings.
            switch (desiredColor)
            {
                case UIColorType.Background:
                    return Color.FromArgb(255, 255, 255, 255);
                case UIColorType.Foreground:
                    return Color.FromArgb(255, 0, 0, 0);
                default:
                    return Color.FromArgb(255, 0, 120, 215);
            }
        }
    }
}
