namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 节点操作
    /// </summary>
    public class NodeOperation
    {
        /// <summary>
        /// 操作行为。取值：移动、复制、粘贴、删除、调整大小、新建、剪切
        /// </summary>
        public static class ActionType
        {
            /// <summary>
            /// 移动
            /// </summary>
            public const string Move = "移动";

            /// <summary>
            /// 复制
            /// </summary>
            public const string Copy = "复制";

            /// <summary>
            /// 粘贴
            /// </summary>
            public const string Paste = "粘贴";

            /// <summary>
            /// 新建
            /// </summary>
            public const string NewlyBuild = "新建";

            /// <summary>
            /// 删除
            /// </summary>
            public const string Delete = "删除";

            /// <summary>
            /// 调整大小
            /// </summary>
            public const string Resize = "调整大小";
            /// <summary>
            /// 剪切
            /// </summary>
            public const string Cut = "剪切";

        }

        /// <summary>
        /// 节点类型。取值：普通节点、图片节点、标注节点、表格节点
        /// </summary>
        public static class NodeType
        {
            /// <summary>
            /// 普通节点
            /// </summary>
            public const string CommonNode = "普通节点";

            /// <summary>
            /// 图片节点
            /// </summary>
            public const string ImageNode = "图片节点";

            /// <summary>
            /// 标注节点
            /// </summary>
            public const string DimensionNode = "标注节点";

            /// <summary>
            /// 表格节点
            /// </summary>
            public const string TableNode = "表格节点";
        }

        /// <summary>
        /// 来源。取值：节点右键菜单、鼠标左键拖动、快捷键、工具栏
        /// </summary>
        public static class Source
        {
            /// <summary>
            /// 节点右键菜单
            /// </summary>
            public const string NodeContextMenu = "节点右键菜单";

            /// <summary>
            /// 鼠标左键拖动
            /// </summary>
            public const string LeftMouseButtonDrag = "鼠标左键拖动";

            /// <summary>
            /// 快捷键
            /// </summary>
            public const string ShortcutKey = "快捷键";

            /// <summary>
            /// 工具栏
            /// </summary>
            public const string Toolbar = "工具栏";
        }
    }
}
