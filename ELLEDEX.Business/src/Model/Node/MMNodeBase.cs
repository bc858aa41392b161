/*
 * Holds the node fields stored under the same column names. NodeModel re-exposes identifier,
 * isFloatingTheme, imgStorageSize and imgRotateAngle through PascalCase properties over the same
 * storage.
 */
namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 节点的基础存储字段（与 NodeTable 同名的列）
    /// </summary>
    public class MMNodeBase
    {
        public string identifier { get; set; }

        public string comment { get; set; }

        public bool isBracketNode { get; set; }

        public bool isFloatingTheme { get; set; }

        public int imgStorageSize { get; set; }

        public int imgRotateAngle { get; set; }
    }
}
