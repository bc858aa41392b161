/*
 * One formula item. GroupIdentifier ties it to its group, and CanEdit starts true while Editing
 * starts false, so a new item is editable but not yet being edited.
 */
namespace ELLEDEX.Business.Model.Formula
{
    /// <summary>
    /// 分组中的一个公式：存储键 Key，LaTeX 与来源名由公式资源按键得出（存于 FormulaItemTable）
    /// </summary>
    public class FormulaItemModel
    {
        public string Identifier { get; set; }

        public string GroupIdentifier { get; set; }

        public string Key { get; set; }

        public int ItemIndex { get; set; }

        public string Latex { get; set; }

        public string SourceName { get; set; }

        public bool CanEdit { get; set; } = true;

        public bool Editing { get; set; }
    }
}
