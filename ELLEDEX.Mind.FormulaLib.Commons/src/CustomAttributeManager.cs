namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 当前选中内容的属性（CustomAttribute）与接收属性变更的编辑对象之间的中转
    /// </summary>
    public class CustomAttributeManager
    {
        private static CustomAttributeManager _instance;

        private CustomAttribute _customAttribute;

        /// <summary>
        /// 当前编辑对象处理属性变更的方法，随选中对象更换
        /// </summary>
        public CustomAttribute.AttributeChangedEventHandler AttributeChanged;

        /// <summary>
        /// 当前属性被更换时通知各属性面板
        /// </summary>
        public event CustomAttribute.AttributeChangedEventHandler DataSourceChanged;

        public static CustomAttributeManager ShareInstance()
        {
            // A single instance, created on the first call.
            return _instance ?? (_instance = new CustomAttributeManager());
        }

        public CustomAttribute CustomAttribute
        {
            get { return _customAttribute; }
            set
            {
                // IsShared is set before DataSourceChanged. A panel that edits the attribute from
                // that handler therefore already forwards changes. Null clears the current
                // attribute and is still announced.
                _customAttribute = value;
                if (value != null)
                {
                    value.IsShared = true;
                }
                DataSourceChanged?.Invoke(value, AttributeChangeType.none);
            }
        }

        internal void SendAttributeChanged(CustomAttribute attribute, AttributeChangeType changeType)
        {
            // With no handler set, the change is dropped.
            AttributeChanged?.Invoke(attribute, changeType);
        }

        /// <summary>
        /// 把最近选定的前景色（CustomAttribute.SelectedForeground）再次应用到当前内容
        /// </summary>
        public void SendForegroundColor()
        {
            // The current attribute may be null here. The color itself is read from
            // SelectedForeground by the receiver.
            SendAttributeChanged(_customAttribute, AttributeChangeType.ChangeForegroundColor);
        }

        public void SendBackgroundColor()
        {
            SendAttributeChanged(_customAttribute, AttributeChangeType.ChangeBackgroundColor);
        }

        public void SendLargerFontSize()
        {
            // Only the direction is sent. The receiver works out the new size.
            SendAttributeChanged(_customAttribute, AttributeChangeType.IncreaseFontSize);
        }

        public void SendSmallerFontSize()
        {
            SendAttributeChanged(_customAttribute, AttributeChangeType.DecreaseFontSize);
        }
    }
}
