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
            ThemeChanger.ThemeChanged += UpdateTheme;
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
