namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 外观操作
    /// </summary>
    public static class AppearanceOperation
    {
        /// <summary>
        /// 来源。取值：右侧装扮列表
        /// </summary>

        public static class Source
        {
            /// <summary>
            /// 右侧装扮列表
            /// </summary>
            public const string DressUpListOnTheRight = "右侧装扮列表";
        }

        /// <summary>
        /// 类型。取值：布局、皮肤、画布背景色、间距、线条颜色、线条粗细、节点背景色、节点边框色、整体字体、局部字体、局部文字颜色、局部文字背景色
        /// </summary>
        public static class Type
        {
            /// <summary>
            /// 布局
            /// </summary>
            public const string Layout = "布局";
            /// <summary>
            /// 皮肤
            /// </summary>
            public const string Skin = "皮肤";
            /// <summary>
            /// 画布背景色
            /// </summary>
            public const string CanvasBackgroundColor = "画布背景色";
            /// <summary>
            /// 间距
            /// </summary>
            public const string Spacing = "间距";
            /// <summary>
            /// 线条颜色
            /// </summary>
            public const string LineColor = "线条颜色";
            /// <summary>
            /// 线条粗细
            /// </summary>
            public const string LineThickness = "线条粗细";
            /// <summary>
            /// 节点背景色
            /// </summary>
            public const string NodeBackgroundColor = "节点背景色";
            /// <summary>
            /// 节点边框色
            /// </summary>
            public const string NodeBorderColor = "节点边框色";
            /// <summary>
            /// 整体字体
            /// </summary>
            public const string OverallFont = "整体字体";
            /// <summary>
            /// 局部字体
            /// </summary>
            public const string LocalFont = "局部字体";
            /// <summary>
            /// 局部文字颜色
            /// </summary>
            public const string LocalTextColor = "局部文字颜色";
            /// <summary>
            /// 局部文字背景色
            /// </summary>
            public const string LocalTextBackgroundColor = "局部文字背景色";
        }
    }
}
