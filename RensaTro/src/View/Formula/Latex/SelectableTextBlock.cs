/*
 * A TextBlock whose text can be focused and selected through TextEditorWrapper, and which can
 * highlight every occurrence of a keyword. SrcText holds the plain text. KeyWordColor rebuilds the
 * content as runs with the matches marked, and ClearKeyWordColor puts SrcText back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RensaTro.View.Formula.Latex
{
    public class SelectableTextBlock : TextBlock
    {
        public string SrcText;
        private readonly TextEditorWrapper _editor;

        /// <summary>
        /// The metadata overrides run once for the type: the block becomes focusable, the editor
        /// command handlers are registered, and a null FocusVisualStyle removes the default focus
        /// rectangle.
        /// </summary>
        static SelectableTextBlock()
        {
            FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata(true));
            TextEditorWrapper.RegisterCommandHandlers(typeof(SelectableTextBlock), true, true, true);
            FocusVisualStyleProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata((object)null));
        }

        public SelectableTextBlock()
        {
            _editor = TextEditorWrapper.CreateFor(this);
        }

        public bool KeyWordColor(
            string strKeyWord,
            string strClr,
            string strUnderline)
        {
            // SrcText must be set before this is called; an empty or absent keyword leaves the
            // text untouched and returns false.
            if (string.IsNullOrEmpty(strKeyWord) || SrcText.Contains(strKeyWord) == false)
            {
                return false;
            }

            Brush brushU = ViewUtils.ToBrush(strUnderline);
            TextDecorationCollection tdc = new TextDecorationCollection();
            TextDecoration td = new TextDecoration();
            td.Location = TextDecorationLocation.Underline;     //设置Underline为下划线
            td.Pen = new Pen(brushU, 1.0);    //设置了下划线的粗细                         
            td.PenThicknessUnit = TextDecorationUnit.FontRecommended;
            tdc.Add(td);

            Brush brush = ViewUtils.ToBrush(strClr);
            var str = SrcText;

            // Setting Text replaces the current inlines, so highlighting twice does not duplicate
            // runs.
            Text = string.Empty;

            // Splits around each match from left to right without overlap: SrcText "a^b^c" with
            // keyword "^" yields runs a, ^, b, ^, c, with the two ^ runs highlighted.
            while (str.IndexOf(strKeyWord) >= 0)
            {
                Inlines.Add(new Run(str.Substring(0, str.IndexOf(strKeyWord))));
                Inlines.Add(new Run(strKeyWord)
                {
                    Background = brush,
                    TextDecorations = tdc
                });

                str = str.Substring(str.IndexOf(strKeyWord) + strKeyWord.Length);
            }

            Inlines.Add(new Run(str));

            return true;
        }

        public void ClearKeyWordColor()
        {
            if (Inlines.Count > 0)
            {
                Inlines.Clear();
                Text = SrcText;
            }
        }
    }
}
