namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 节点编辑
    /// </summary>
    public static class NodeEditing
    {
        /// <summary>
        /// 编辑状态。取值：开始编辑、结束编辑
        /// </summary>
        public static class EditState
        {
            /// <summary>
            /// 开始编辑
            /// </summary>
            public const string StartEditing = "开始编辑";
            /// <summary>
            /// 结束编辑
            /// </summary>
            public const string EndEditing = "结束编辑";


        }

        /// <summary>
        /// 来源。取值：双击节点、点击画布、空格键、回车键
        /// </summary>
        public static class Source
        {
            /// <summary>
            /// 空格键
            /// </summary>
            public const string SpaceKey = "空格键";
            /// <summary>
            /// 双击节点
            /// </summary>
            public const string DoubleClickOnTheNode = "双击节点";
            /// <summary>
            /// 点击画布
            /// </summary>
            public const string ClickOnCanvas = "点击画布";
            /// <summary>
            /// 回车键
            /// </summary>
            public const string Enter = "回车键";


        }


    }
}
