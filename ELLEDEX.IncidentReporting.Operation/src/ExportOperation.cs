namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 导出操作
    /// </summary>
    public static class ExportOperation
    {

        /// <summary>
        /// 导出类型。取值：图片、PDF、mkr
        /// </summary>
        public static class ExportType
        {
            /// <summary>
            /// 图片
            /// </summary>
            public const string Image = "图片";
            /// <summary>
            /// PDF
            /// </summary>
            public const string PDF = "PDF";
            /// <summary>
            /// mkr
            /// </summary>
            public const string mkr = "mkr";
        }
    }
}
