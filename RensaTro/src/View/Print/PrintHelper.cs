/*
 * Selects what printing renders: outline text or mind map, whole map or one node.
 */
namespace RensaTro.View.Print
{
    public enum PrintModel
    {
        Text,           //按照大纲打印
        MindMap         //按照脑图打印
    }

    public enum PrintNode
    {
        MapNode,        // 打印整张脑图
        SingleNode      // 只打印单个节点
    }
}
