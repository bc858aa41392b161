/*
 * Attaches a Range value to a TextBlock and repaints its text backgrounds whenever that value
 * changes. The whole content first gets the range's normal background, or transparent if none is
 * set. The span from Start to End then gets the selection color. GetRange and SetRange read and
 * write the attached property, and OnRangeChanged does the painting through
 * TextRange.ApplyPropertyValue. ISelectionRange supplies the offsets, the dark-skin flag and
 * optional custom colors, where a default Color means the built-in one is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RensaTro.Behavior
{
    // 高亮文本框的依赖属性类。
    public static class HighlightTextBlockBehavior
    {
        // 定义依赖属性。
        private static readonly DependencyProperty RangeProperty = DependencyProperty.RegisterAttached("Range", typeof(ISelectionRange), typeof(HighlightTextBlockBehavior), new PropertyMetadata(null, OnRangeChanged));

        // 得到依赖属性Range的值。
        public static ISelectionRange GetRange(DependencyObject obj)
        {
            return (ISelectionRange)obj.GetValue(RangeProperty);
        }

        // 设置依赖属性Range的值。
        public static void SetRange(DependencyObject obj, ISelectionRange value)
        {
            obj.SetValue(RangeProperty, value);
        }

        /// <summary>
        /// 改变依赖属性值。
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // 显示高亮TextBlock。
            TextBlock block = d as TextBlock;
            // Only TextBlock content is repainted; on any other element a change of Range is
            // ignored.
            if (block == null)
            {
                return;
            }

            // 取得范围，如果为null就不给颜色。
            ISelectionRange range = GetRange(d);
            // Fully transparent is the fallback. Because default(Color) is all zero, a
            // NormalBackground left at default falls through to this brush.
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            if (range != null)
            {
                if (range.NormalBackground != default(Color))
                {
                    brush = new SolidColorBrush(range.NormalBackground);
                }
            }

            // The whole text is reset first, so a previous selection highlight disappears before
            // the new one is drawn, including when Range becomes null.
            TextRange wholeRange = new TextRange(block.ContentStart, block.ContentEnd);
            wholeRange.ApplyPropertyValue(TextBlock.BackgroundProperty, brush);

            if (range == null)
            {
                return;
            }

            // A negative Start or End turns off the selection highlight but keeps the normal
            // background.
            if (range.Start < 0 || range.End < 0)
            {
                return;
            }

            try
            {
                // A light yellow is the built-in selection color for the dark skin, and a light
                // blue for the other skin.
                SolidColorBrush select = new SolidColorBrush(range.DarkSkin ? Color.FromArgb(255, 254, 252, 200) : Color.FromArgb(255, 208, 247, 255));

                if (range != null)
                {
                    if (range.SelectionBackground != default(Color))
                    {
                        select = new SolidColorBrush(range.SelectionBackground);
                    }
                }

                // GetPositionAtOffset counts symbols, so the +1 steps past the opening of the
                // first inline. With a single Run, Start 2 and End 5 cover characters 2 to 4. An
                // offset past the end yields null, the constructor throws, and only the normal
                // background remains.
                TextRange selected = new TextRange(block.ContentStart.GetPositionAtOffset(range.Start + 1), block.ContentStart.GetPositionAtOffset(range.End + 1));
                selected.ApplyPropertyValue(TextBlock.BackgroundProperty, select);
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.Message);
                Console.WriteLine(ee.StackTrace);
            }
        }
    }

    /// <summary>
    /// The only reader here is OnRangeChanged, which treats Start and End as offsets into the
    /// TextBlock content.
    /// </summary>
    public interface ISelectionRange : ICloneable
    {
        int Start
        {
            get;
        }
        int End
        {
            get;
        }
        bool DarkSkin
        {
            get;
        }
        Color SelectionBackground
        {
            get;
        }
        Color NormalBackground
        {
            get;
        }
    }
}
