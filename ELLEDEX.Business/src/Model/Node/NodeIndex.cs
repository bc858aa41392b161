/*
 * Records where a child sits among its siblings: its position on the left and right sides of the
 * root and its overall position. EqualsTo compares two such records.
 */
namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 子节点位置：左侧、右侧（根节点的两侧）及全部子节点中的序号，-1 表示未指定
    /// </summary>
    public class NodeIndex
    {
        public int LeftIndex { get; set; }

        public int RightIndex { get; set; }

        public int TotalIndex { get; set; }

        public NodeIndex(int leftIndex, int rightIndex, int totalIndex)
        {
            LeftIndex = leftIndex;
            RightIndex = rightIndex;
            TotalIndex = totalIndex;
        }

        /// <summary>
        /// withSides 为真（根节点的子节点）时左右序号也须相同
        /// </summary>
        public bool EqualsTo(NodeIndex index, bool withSides)
        {
            // A null index never matches. The overall position is checked first, and the side
            // positions only count when withSides is true; for example, (0, 2, 5) equals (1, 2, 5)
            // without sides but not with them.
            if (index == null || TotalIndex != index.TotalIndex)
            {
                return false;
            }
            return !withSides || (LeftIndex == index.LeftIndex && RightIndex == index.RightIndex);
        }
    }
}
