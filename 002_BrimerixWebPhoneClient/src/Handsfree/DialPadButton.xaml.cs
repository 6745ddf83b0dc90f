/*
 * A dial pad key that shows a digit and its letters, and raises OnClick when its inner button is
 * clicked. Setting Number or Letters runs a static change callback that copies the value into the
 * matching label and into the automation names that screen readers read. The key applies the
 * ThemeChanger theme when it is constructed and each time it loads, and it subscribes to the
 * static ThemeChanged delegate only while it is loaded.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;


namespace Brimerix.WebPhoneClient.Handsfree
{
    public partial class DialPadButton : UserControl
    {
        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register("Number", typeof(string), typeof(DialPadButton), new PropertyMetadata(null, OnNumberChangedCallback));
        public static readonly DependencyProperty LettersProperty =
            DependencyProperty.Register("Letters", typeof(string), typeof(DialPadButton), new PropertyMetadata(null, OnLettersChangedCallback));

        public string Number
        {
            get { return (string)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        public string Letters
        {
            get { return (string)GetValue(LettersProperty); }
            set { SetValue(LettersProperty, value); }
        }

        bool _hovered;

        public event EventHandler OnClick;

        private static void OnNumberChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as DialPadButton;
            var accessibleName = e.NewValue.ToString();
            target.NumberLabel.Text = accessibleName;
            target.NumberLabel.SetValue(AutomationProperties.NameProperty, accessibleName);
            // String.Contains does a substring test here, so a Number of "*" or "#" collapses the
            // letters label.
            if ("*#".Contains(accessibleName))
            {
                target.LettersLabel.Visibility = Visibility.Collapsed;
            }
        }

        private static void OnLettersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as DialPadButton;
            var letters = e.NewValue.ToString();
            target.LettersLabel.Text = letters;

            // add space between each character so it will be easier for users using accessibility options to understand the letters
            var accessibleName = AddSpacesBetweenCharacters(letters);
            // The button takes the spaced letters as its automation name, while the number label
            // keeps the digit set in OnNumberChangedCallback.
            target.Button.SetValue(AutomationProperties.NameProperty, accessibleName);
            target.LettersLabel.SetValue(AutomationProperties.NameProperty, accessibleName);
        }

        private static string AddSpacesBetweenCharacters(string input)
        {
            // Null, empty and one-character input come back unchanged; otherwise "ABC" becomes "A
            // B C".
            if (string.IsNullOrEmpty(input) || input.Length == 1)
            {
                return input;
            }
            return string.Join(" ", input.ToCharArray());
        }

        public DialPadButton()
        {
            InitializeComponent();
            // Subscribing on Loaded and unsubscribing on Unloaded stops the static ThemeChanged
            // delegate from holding the control after it leaves the tree, and the UpdateTheme call
            // on load picks up any theme change made while it was unloaded.
            Loaded += (sender, e) => { UI.ThemeChanger.ThemeChanged += UpdateTheme; UpdateTheme(); };
            Unloaded += (sender, e) => UI.ThemeChanger.ThemeChanged -= UpdateTheme;
            UpdateTheme();
        }

        private void UpdateTheme()
        {
            UI.ThemeChanger.UpdateThemeForCurrentElement(this);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick?.Invoke(this, e);
        }
    }
}
