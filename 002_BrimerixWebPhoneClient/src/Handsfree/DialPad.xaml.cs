using System;
using System.Windows.Controls;
using Brimerix.WebPhoneClient.UI;

namespace Brimerix.WebPhoneClient.Handsfree
{
    /// <summary>
    /// Interaction logic for DialPad.xaml
    /// </summary>
    public partial class DialPad : UserControl
    {
        public DialPad()
        {
            InitializeComponent();
            // Theme changes are followed only while the pad is in a window, so a pad taken out
            // of it is not kept alive by the static event; one made meanwhile is applied on load.
            Loaded += (sender, e) => { ThemeChanger.ThemeChanged += UpdateTheme; UpdateTheme(); };
            Unloaded += (sender, e) => ThemeChanger.ThemeChanged -= UpdateTheme;
            // Apply the current theme now; the event covers only later changes.
            UpdateTheme();
        }
        
        private void UpdateTheme()
        {
            ThemeChanger.UpdateThemeForCurrentElement(this);
        }

        private void DialPadButton_OnClick(object sender, EventArgs e)
        {
            DialPadButton dpb = (DialPadButton)sender;
            // Raises the key text, e.g. "*" or "#"; ignored when nobody subscribes.
            OnDigit?.Invoke(this, dpb.Number);
        }

        public event EventHandler<string> OnDigit;
    }
}
