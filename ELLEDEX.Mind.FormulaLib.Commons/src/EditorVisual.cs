using System.Windows;
using System.Windows.Input;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 嵌在文本里的可编辑块（公式、表格）的基类：文本编辑器把键盘、输入法、鼠标和剪贴板操作转交给活动块
    /// </summary>
    public abstract class EditorVisual : EditorInnerVisual
    {
        /// <summary>
        /// These are plain flags. Setting them does not redraw anything.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool ShouldShowCaret { get; set; }

        public abstract double Width { get; }

        public abstract double Height { get; }

        public abstract SelectCoverType SelectCoverType { get; set; }

        public abstract void Render();

        public abstract void OnMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e);

        public abstract void PreviewKeyDownAction(KeyEventArgs e);

        public abstract void Backward();

        public abstract void OnTextInput(TextCompositionEventArgs e);

        public abstract bool IsOnIME(string text);

        public abstract void OnIMEInput();

        public abstract void OnIMEStartComposition();

        public abstract void OnIMEComposition(string text);

        public abstract void OnIMEEndComposition();

        public abstract void BreakLine(bool shouldBreakLine = true);

        public abstract Point GetCaretPoint();

        public abstract double GetCaretHeight();

        public abstract bool GetCaretItalic();

        /// <summary>
        /// By default the block is cleared. InactiveWithoutClear takes a Direction instead of a
        /// clear flag.
        /// </summary>
        public abstract void Inactive(bool clear = true);

        public abstract void InactiveWithoutClear(Direction direction);

        /// <summary>
        /// Both flags default to false. Callers pass true to also act on the containing editor.
        /// </summary>
        public abstract void Active(bool needActiveInEditor = false, bool needSelectInEditor = false);

        public abstract void SetEditing();

        public abstract void Copy();

        public abstract void Cut();

        public abstract void Paste();
    }
}
