/*
 * Holds one set of text, node and cell attribute values shared by the properties panel and the
 * editor. Every property setter goes through Set, which ignores an unchanged value and raises
 * PropertyChanged. Set forwards the change kind to CustomAttributeManager only when IsShared is
 * on. UpdateData, Clone and CombineAttributes write the backing fields directly, so they never
 * forward a change. The two Selected color properties are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 属性面板与编辑器之间传递的一组文本/节点/单元格属性。
    /// 面板改动经 CustomAttributeManager 交出过的实例的属性时，变更通过 AttributeChanged 发给当前的编辑对象；
    /// 编辑器新建、尚未交给管理器的实例只是数据，设值不会发出变更。
    /// </summary>
    public class CustomAttribute : INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for listeners that receive the changed instance together with its change kind.
        /// </summary>
        public delegate void AttributeChangedEventHandler(CustomAttribute attribute, AttributeChangeType changeType);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CopyValues and CombineAttributes write these fields directly, which bypasses Set and its
        /// notifications.
        /// </summary>
        private string _fontName;
        private double _fontSize;
        private bool _isBold;
        private bool _isItalic;
        private bool _isUnderline;
        private bool _isStrikeThrough;
        private int _alignment;
        private string _foregroundColor;
        private string _backgroundColor;
        private string _contentColor;
        private string _borderColor;
        private int _borderShape;
        private int _horizontalAlignment;
        private int _verticalAlignment;
        private double _rowHeight;
        private double _columnWidth;
        private bool _isApplyToAllCell;

        /// <summary>
        /// 已由 CustomAttributeManager 交给面板
        /// </summary>
        internal bool IsShared { get; set; }

        /// <summary>
        /// Setting FontName to the value it already holds raises nothing. A new value notifies
        /// bindings and, on a shared instance, sends ChangeFontName to the manager.
        /// </summary>
        public string FontName { get => _fontName; set => Set(ref _fontName, value, AttributeChangeType.ChangeFontName); }

        public double FontSize { get => _fontSize; set => Set(ref _fontSize, value, AttributeChangeType.ChangeFontSize); }

        public bool IsBold { get => _isBold; set => Set(ref _isBold, value, AttributeChangeType.ApplyBold); }

        public bool IsItalic { get => _isItalic; set => Set(ref _isItalic, value, AttributeChangeType.ApplyItalic); }

        public bool IsUnderline { get => _isUnderline; set => Set(ref _isUnderline, value, AttributeChangeType.UnderlineChanged); }

        public bool IsStrikeThrough { get => _isStrikeThrough; set => Set(ref _isStrikeThrough, value, AttributeChangeType.StrikeThroughChanged); }

        /// <summary>
        /// 文本对齐（TextAlignment 的整数值）
        /// </summary>
        public int Alignment { get => _alignment; set => Set(ref _alignment, value, AttributeChangeType.ChangeAlignment); }

        public string ForegroundColor { get => _foregroundColor; set => Set(ref _foregroundColor, value, AttributeChangeType.ChangeForegroundColor); }

        public string BackgroundColor { get => _backgroundColor; set => Set(ref _backgroundColor, value, AttributeChangeType.ChangeBackgroundColor); }

        public string ContentColor { get => _contentColor; set => Set(ref _contentColor, value, AttributeChangeType.ContentColor); }

        public string BorderColor { get => _borderColor; set => Set(ref _borderColor, value, AttributeChangeType.BorderColor); }

        /// <summary>
        /// BorderShape and the alignment properties hold plain integers; this class does not check
        /// their range.
        /// </summary>
        public int BorderShape { get => _borderShape; set => Set(ref _borderShape, value, AttributeChangeType.BorderShape); }

        public int HorizontalAlignment { get => _horizontalAlignment; set => Set(ref _horizontalAlignment, value, AttributeChangeType.HorizontalAlignment); }

        public int VerticalAlignment { get => _verticalAlignment; set => Set(ref _verticalAlignment, value, AttributeChangeType.VerticalAlignment); }

        public double RowHeight { get => _rowHeight; set => Set(ref _rowHeight, value, AttributeChangeType.RowHeight); }

        public double ColumnWidth { get => _columnWidth; set => Set(ref _columnWidth, value, AttributeChangeType.ColumnWidth); }

        /// <summary>
        /// IsApplyToAllCell forwards ApplyToAllCell when the instance is shared, like the other
        /// setters.
        /// </summary>
        public bool IsApplyToAllCell { get => _isApplyToAllCell; set => Set(ref _isApplyToAllCell, value, AttributeChangeType.ApplyToAllCell); }

        /// <summary>
        /// 下一次颜色变更取皮肤默认色
        /// </summary>
        public bool IsDefaultSkinColor { get; set; }

        /// <summary>
        /// 最近一次在取色器中选定的前景色：各面板共用，编辑器应用前景色时读取它
        /// </summary>
        public static string SelectedForeground { get; set; }

        /// <summary>
        /// Static like SelectedForeground, so every instance sees the same value.
        /// </summary>
        public static string SelectedBackground { get; set; }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so each setter
        /// notifies under its own name.
        /// </summary>
        private void Set<T>(ref T field, T value, AttributeChangeType changeType, [CallerMemberName] string propertyName = null)
        {
            // The default comparer compares strings by content and doubles by value, so setting
            // the same font or size again does nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            // Bindings are notified first; the manager then passes the change on to the current
            // editing target.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (IsShared)
            {
                CustomAttributeManager.ShareInstance().SendAttributeChanged(this, changeType);
            }
        }

        /// <summary>
        /// Fit commands have no stored value and go to the manager whether or not the instance is
        /// shared.
        /// </summary>
        public void OnFitRowHeight()
        {
            CustomAttributeManager.ShareInstance().SendAttributeChanged(this, AttributeChangeType.FitToRowHeight);
        }

        public void OnFitColumnWidth()
        {
            CustomAttributeManager.ShareInstance().SendAttributeChanged(this, AttributeChangeType.FitToColumnWidth);
        }

        /// <summary>
        /// 复制另一实例的属性值而不发出变更；绑定到本实例的界面随之刷新
        /// </summary>
        public void UpdateData(CustomAttribute attribute)
        {
            CopyValues(attribute, this);
            // An empty property name tells WPF bindings that every property changed, so one event
            // refreshes the whole panel. IsShared is not copied and no change goes to the manager.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public CustomAttribute Clone()
        {
            // The copy starts with IsShared off, so setting its properties raises only
            // PropertyChanged.
            var result = new CustomAttribute();
            CopyValues(this, result);
            return result;
        }

        /// <summary>
        /// 多个对象的共同属性：各对象一致的值保留，不一致的取默认值
        /// </summary>
        public static CustomAttribute CombineAttributes(List<CustomAttribute> attributes)
        {
            var result = new CustomAttribute();
            if (attributes == null || attributes.Count == 0)
            {
                // Null or empty input gives an instance that holds only default values.
                return result;
            }
            // Compares each attribute's value with the first one's. With font sizes 12 and 12 the
            // result is 12, with 12 and 14 it is 0, and differing font names give null.
            T Common<T>(Func<CustomAttribute, T> get)
            {
                var first = get(attributes[0]);
                return attributes.All(p => EqualityComparer<T>.Default.Equals(get(p), first)) ? first : default(T);
            }
            result._fontName = Common(p => p._fontName);
            result._fontSize = Common(p => p._fontSize);
            result._isBold = Common(p => p._isBold);
            result._isItalic = Common(p => p._isItalic);
            result._isUnderline = Common(p => p._isUnderline);
            result._isStrikeThrough = Common(p => p._isStrikeThrough);
            result._alignment = Common(p => p._alignment);
            result._foregroundColor = Common(p => p._foregroundColor);
            result._backgroundColor = Common(p => p._backgroundColor);
            result._contentColor = Common(p => p._contentColor);
            result._borderColor = Common(p => p._borderColor);
            result._borderShape = Common(p => p._borderShape);
            result._horizontalAlignment = Common(p => p._horizontalAlignment);
            result._verticalAlignment = Common(p => p._verticalAlignment);
            result._rowHeight = Common(p => p._rowHeight);
            result._columnWidth = Common(p => p._columnWidth);
            result._isApplyToAllCell = Common(p => p._isApplyToAllCell);
            // IsDefaultSkinColor is combined the same way, so it is true only when every attribute
            // has it set.
            result.IsDefaultSkinColor = Common(p => p.IsDefaultSkinColor);
            return result;
        }

        /// <summary>
        /// Copies every per-instance value except IsShared; the static Selected colors belong to no
        /// instance.
        /// </summary>
        private static void CopyValues(CustomAttribute from, CustomAttribute to)
        {
            to._fontName = from._fontName;
            to._fontSize = from._fontSize;
            to._isBold = from._isBold;
            to._isItalic = from._isItalic;
            to._isUnderline = from._isUnderline;
            to._isStrikeThrough = from._isStrikeThrough;
            to._alignment = from._alignment;
            to._foregroundColor = from._foregroundColor;
            to._backgroundColor = from._backgroundColor;
            to._contentColor = from._contentColor;
            to._borderColor = from._borderColor;
            to._borderShape = from._borderShape;
            to._horizontalAlignment = from._horizontalAlignment;
            to._verticalAlignment = from._verticalAlignment;
            to._rowHeight = from._rowHeight;
            to._columnWidth = from._columnWidth;
            to._isApplyToAllCell = from._isApplyToAllCell;
            to.IsDefaultSkinColor = from.IsDefaultSkinColor;
        }
    }
}
