namespace ELLEDEX.IncidentReporting.Operation
{
        /// <summary>
        /// 附加项
        /// </summary>
        public static class AdditionalItems
        {
            /// <summary>
            /// 行为。取值：添加、删除、复制、粘贴、开启、关闭
            /// </summary>
            public static class Action
            {
            /// <summary>
            /// 添加
            /// </summary>
            public const string Add = "添加";
            /// <summary>
            /// 删除
            /// </summary>
            public const string Delete = "删除";
            /// <summary>
            /// 复制
            /// </summary>
            public const string Copy = "复制";
            /// <summary>
            /// 粘贴
            /// </summary>
            public const string Paste = "粘贴";
            /// <summary>
            /// 开启
            /// </summary>
            public const string On = "开启";
            /// <summary>
            /// 关闭
            /// </summary>
            public const string Off = "关闭";
        }

            /// <summary>
            /// 来源。取值：工具栏、快捷键、右键菜单、删除所有文字、右侧表情列表、弹出表情菜单、弹出图标菜单
            /// </summary>
            public static class Source
            {
            /// <summary>
            /// 工具栏
            /// </summary>
            public const string Toolbar = "工具栏";
            /// <summary>
            /// 快捷键
            /// </summary>
            public const string ShortcutKey = "快捷键";
            /// <summary>
            /// 右键菜单
            /// </summary>
            public const string RightClickMenu = "右键菜单";
            /// <summary>
            /// 删除所有文字
            /// </summary>
            public const string DeleteAllText = "删除所有文字";
            /// <summary>
            /// 右侧表情列表
            /// </summary>
            public const string RightEmojiList = "右侧表情列表";
            /// <summary>
            /// 弹出表情菜单
            /// </summary>
            public const string PopupEmojiMenu = "弹出表情菜单";
            /// <summary>
            /// 弹出图标菜单
            /// </summary>
            public const string PopupIconMenu = "弹出图标菜单";

        }
            /// <summary>
            /// 附加项类型
            /// </summary>
            public static class Type
            {
            /// <summary>
            /// 联系类型
            /// </summary>
            public const string Contact = "联系";
            /// <summary>
            /// 汇总类型
            /// </summary>
            public const string Summary = "汇总";
            /// <summary>
            /// 注释类型
            /// </summary>
            public const string Notes = "注释";
            /// <summary>
            /// 标注类型
            /// </summary>
            public const string Tagging = "标注";
            /// <summary>
            /// 表格类型
            /// </summary>
            public const string Table = "表格";
            /// <summary>
            /// 公式类型
            /// </summary>
            public const string Formula = "公式";
            /// <summary>
            /// 剪贴画类型
            /// </summary>
            public const string ClipArt = "剪贴画";
            /// <summary>
            /// 图标类型
            /// </summary>
            public const string Icon = "图标";

            /// <summary>
            /// 链接
            /// </summary>
            public const string Link = "链接";

        }

        }
}
