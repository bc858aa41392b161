namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 搜索
    /// </summary>
    public static class SearchOperation
    {

        /// <summary>
        /// 搜索类型。取值：文件搜索、节点搜索
        /// </summary>
        public static class Type
        {
            /// <summary>
            /// 文件搜索
            /// </summary>
            public const string FileSearch = "文件搜索";
            /// <summary>
            /// 节点搜索
            /// </summary>
            public const string NodeSearch = "节点搜索";

        }
    }
}
