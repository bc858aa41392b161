namespace ELLEDEX.MapLibrary.Node
{
    /// <summary>
    /// A topic's outline number: PathNum among its siblings, StrategyLevel picks the numbering style,
    /// LevelPath is the dotted number ("1.2.3") used for the first three levels.
    /// </summary>
    public class NodeLevelPath
    {
        private readonly MindBaseNode node;

        public NodeLevelPath(MindBaseNode node)
        {
            this.node = node;
        }

        public int PathNum { get; set; }

        public int StrategyLevel { get; set; }

        public string LevelPath
        {
            get
            {
                var parent = node.ParentNode;
                if (parent == null || parent.ParentNode == null)
                    return PathNum.ToString();
                return parent.NodePath.LevelPath + "." + PathNum;
            }
        }
    }
}
