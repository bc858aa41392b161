/*
 * Holds one shared in-app clipboard: copy code replaces its collections wholesale, and
 * VaildPasteType changes only when nodes are added.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 程序内部的粘贴板：复制的文件、节点及其括号
    /// </summary>
    public class PasteBoard
    {
        /// <summary>
        /// Created once when the type initializes; DefaultPasteBoard always returns this one
        /// instance.
        /// </summary>
        private static readonly PasteBoard defaultPasteBoard = new PasteBoard();

        public CurrentVaildPasteType VaildPasteType { get; set; } = CurrentVaildPasteType.None;

        public List<MapModel> pasteMapModels { get; private set; } = new List<MapModel>();

        public List<NodeModel> pasteNodeModels { get; private set; } = new List<NodeModel>();

        /// <summary>
        /// 括号，键为所含子节点 id 的逗号连接
        /// </summary>
        public Dictionary<string, BracketModel> pasteBacketModels { get; private set; } = new Dictionary<string, BracketModel>();

        public static PasteBoard DefaultPasteBoard()
        {
            return defaultPasteBoard;
        }

        public void AddMapModels(List<MapModel> mapModels)
        {
            // Copies into a new list, so later changes to the caller's list do not show here; the
            // items themselves are shared.
            pasteMapModels = new List<MapModel>(mapModels);
        }

        public void AddNodeModels(List<NodeModel> nodeModels)
        {
            pasteNodeModels = new List<NodeModel>(nodeModels);
            // Only adding nodes sets the paste type; adding maps or brackets leaves it as it was.
            VaildPasteType = CurrentVaildPasteType.TextData;
        }

        public void AddBracketModel(Dictionary<string, BracketModel> bracketModels)
        {
            pasteBacketModels = new Dictionary<string, BracketModel>(bracketModels);
        }

        /// <summary>
        /// 清空复制的节点和括号
        /// </summary>
        public void ClearNodeModel()
        {
            // VaildPasteType and the copied maps stay as they were.
            pasteNodeModels = new List<NodeModel>();
            pasteBacketModels = new Dictionary<string, BracketModel>();
        }
    }
}
