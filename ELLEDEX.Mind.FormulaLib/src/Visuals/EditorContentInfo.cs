/*
 * A plain data holder for one snapshot of a text editor's content: text, insert location,
 * selection range, formula and table atoms with their selected subsets, the active visual, and
 * link, colour, attribute and mark-line lists. The undo helpers in VisualTextEditor take one
 * snapshot before an action and one after it, and restore them through ReadEditorContentInfo.
 */
using System.Collections.Generic;

using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class EditorContentInfo
    {
        public Range SelectedRange { get; set; }

        public int InsertLocation { get; set; }

        public string Text { get; set; }

        public List<FormulaOrderAtom> FormulaAtoms { get; set; }

        public List<FormulaOrderAtom> SelectedFormulaAtoms { get; set; }

        public List<TableOrderAtom> TableAtoms { get; set; }

        public List<TableOrderAtom> SelectedTableAtoms { get; set; }

        public EditorVisual ActiveVisual { get; set; }

        public List<LinkInfo> LinkInfos { get; set; }

        public List<FgColorInfo> FgColorInfos { get; set; }

        public List<BgColorInfo> BgColorInfos { get; set; }

        public List<TextAttributeInfo> TextAttributeInfos { get; set; }

        public List<MarkLineInfo> MarkLineInfos { get; set; }
    }
}
