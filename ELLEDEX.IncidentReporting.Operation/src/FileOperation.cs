using ELLEDEX.Constant.Enums;

namespace ELLEDEX.IncidentReporting.Operation
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileOperation
    {
        /// <summary>
        /// 布局类型。取值：横-双向、横-向右、竖向、鱼骨-左、鱼骨-右、流程图、树状
        /// </summary>
        public static class LayoutType
        {

            /// <summary>
            /// 横-双向
            /// </summary>
            public const string TwoWay = "横-双向";

            /// <summary>
            /// 横-向右
            /// </summary>
            public const string TowardsTheRight = "横-向右";

            /// <summary>
            /// 竖向
            /// </summary>
            public const string Vertical = "竖向";

            /// <summary>
            /// 鱼骨 - 左
            /// </summary>
            public const string FishBoneLeft = "鱼骨 - 左";

            /// <summary>
            /// 鱼骨 - 右
            /// </summary>
            public const string FishBoneRight = "鱼骨 - 右";

            /// <summary>
            /// 流程图
            /// </summary>
            public const string FlowChart = "流程图";

            /// <summary>
            /// 树状
            /// </summary>
            public const string Tree = "树状";

            /// <summary>
            /// 默认
            /// </summary>
            public const string Default = "默认";
            /// <summary>
            /// 无
            /// </summary>
            public const string Nothing = "无";

            /// <summary>
            /// 获取细分布局类型
            /// </summary>
            /// <param name="filetype"></param>
            /// <returns></returns>
            public static string GetLayoutType(PageLayoutType filetype)
            {
                // A PageLayoutType not matched here, including any value added to the enum later,
                // is reported as the two-way horizontal layout and not as Default or Nothing. For
                // example, an unlisted value gives "横-双向". Both fishbone labels have spaces around
                // the dash, unlike the "横-" labels and the doc text, so matches on those strings
                // must keep the spaces.
                return filetype switch
                {
                    PageLayoutType.Vertical => Vertical,
                    PageLayoutType.TreeRight => TowardsTheRight,
                    PageLayoutType.DTree => TwoWay,
                    PageLayoutType.FlowChart => FlowChart,
                    PageLayoutType.FishHeadLeft => FishBoneLeft,
                    PageLayoutType.FishHeadRight => FishBoneRight,
                    PageLayoutType.Tree => Tree,
                    _ => TwoWay
                };
            }
        }

        /// <summary>
        /// 操作行为。取值：移动、复制、粘贴、新建、删除、重命名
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
            /// 重命名
            /// </summary>
            public const string Rename = "重命名";
        }
        /// <summary>
        /// 文件类型。取值：思维导图、流程图、文件夹
        /// </summary>
        public static class FileType
        {
            /// <summary>
            /// 思维导图
            /// </summary>
            public const string MindMap = "思维导图";

            /// <summary>
            /// 流程图
            /// </summary>
            public const string FlowChart = "流程图";

            /// <summary>
            /// 文件夹
            /// </summary>
            public const string Folder = "文件夹";

            /// <summary>
            /// 未知
            /// </summary>
            public const string Unknown = "未知";

        }
        /// <summary>
        /// 步骤来源。取值：工具栏、文件列表右键菜单、文件列表拖动
        /// </summary>
        public static class Source
        {
            /// <summary>
            /// 步骤来源工具栏
            /// </summary>
            public const string Toolbar = "工具栏";

            /// <summary>
            /// 步骤来源 - 文件列表右建菜单
            /// </summary>
            public const string RightClickFileList = "文件列表右键菜单";

            /// <summary>
            /// 步骤来源 - 文件列表拖动
            /// </summary>
            public const string FileListDrag = "文件列表拖动";

        }


    }

}
