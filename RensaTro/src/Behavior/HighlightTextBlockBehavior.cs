/*
 * Attached behavior that paints a character range of a TextBlock's text with a selection
 * background. Assigning Range through SetRange triggers OnRangeChanged, which first resets all
 * text to the range's normal background (or transparent), then, for a non-null range with
 * non-negative bounds, paints Start to End in the selection colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RensaTro.Behavior
{
    public interface ISelectionRange : ICloneable
    {
        int Start { get; }
        int End { get; }

        bool DarkSkin { get; }

        Color SelectionBackground { get; }

        Color NormalBackground { get; }
    }

    public static class HighlightTextBlockBehavior
    {
        /// <summary>
        /// The change callback runs only when a different value is assigned, so editing the same
        /// instance in place does not repaint; a new object has to be set.
        /// </summary>
        private static readonly DependencyProperty RangeProperty = DependencyProperty.RegisterAttached(
            "Range",
            typeof(ISelectionRange),
            typeof(HighlightTextBlockBehavior),
            new PropertyMetadata(null, OnRangeChanged));

        public static ISelectionRange GetRange(DependencyObject obj)
        {
            return (ISelectionRange)obj.GetValue(RangeProperty);
        }

        public static void SetRange(DependencyObject obj, ISelectionRange value)
        {
            obj.SetValue(RangeProperty, value);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock textBlock))
            {
                return;
            }

            var range = GetRange(d);

            var backGround = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            if (range != null)
            {
                if (range.NormalBackground != default(Color))
                {
                    backGround = new SolidColorBrush(range.NormalBackground);
                }
            }

            // Resetting the whole content first removes any earlier highlight before the new one
            // is drawn, and is the only step taken when the range is null or has a negative bound.
            var mRange = new TextRange(textBlock.ContentStart, textBlock.ContentEnd);
            mRange.ApplyPropertyValue(TextElement.BackgroundProperty, backGround);

            if (range == null)
            {
                return;
            }

            if (range.Start < 0 || range.End < 0)
            {
                return;
            }
            try
            {
                // The fallback selection colour depends on DarkSkin; a non-default
                // SelectionBackground replaces it.
                Brush SelectionBackground = new SolidColorBrush(range.DarkSkin ? Color.FromArgb(255, 254, 252, 200) : Color.FromArgb(255, 208, 247, 255));

                if (range != null)
                {
                    if (range.SelectionBackground != default(Color))
                    {
                        SelectionBackground = new SolidColorBrush(range.SelectionBackground);
                    }
                }

                // Offsets count symbols from ContentStart, so +1 steps past the opening edge of
                // the first inline: for text held in one Run, Start 0 and End 3 cover the first
                // three characters. An offset past the content gives a null position, and the
                // resulting exception is caught and written to the console.
                var documentRange = new TextRange(textBlock.ContentStart.GetPositionAtOffset(range.Start + 1),
                    textBlock.ContentStart.GetPositionAtOffset(range.End + 1));
                documentRange.ApplyPropertyValue(TextElement.BackgroundProperty, SelectionBackground);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
