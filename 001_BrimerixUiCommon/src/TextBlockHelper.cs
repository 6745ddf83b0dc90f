/*
 * Lets a TextBlock show text with bold spans through an attached FormattedText string. Whenever
 * the value changes, the callback clears the block's inlines, splits the text on <b> and </b>
 * markers, and adds each piece as a Run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Brimerix.UiCommon
{
    public static class TextBlockHelper
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty,
                new PropertyChangedCallback((sender, e) =>
                {
                    var newTextValue = e.NewValue as string ?? string.Empty;
                    var textBlock = sender as TextBlock;

                    if (textBlock != null)
                    {
                        textBlock.Inlines.Clear();

                        // Pieces alternate between normal and bold by index parity, e.g.
                        // "a<b>b</b>c" splits into a, b and c with only b bold. Markers are not
                        // matched as pairs, so an extra marker shifts which of the later pieces
                        // are bold.
                        var subStrings = newTextValue.Split(new[] { "<b>", "</b>" }, StringSplitOptions.None);
                        for (var i = 0; i < subStrings.Length; ++i)
                        {
                            textBlock.Inlines.Add(new Run
                            {
                                Text = subStrings[i],
                                FontWeight = i % 2 == 1 ? FontWeights.Bold : FontWeights.Normal
                            });
                        }
                    }
                })));

        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }
    }
}
