/*
 * Holds the text that trackers send as event category, action and label, plus integer threshold
 * arrays for count-based actions. Nearly every member is a const string, read through the class
 * name; the compiler copies const values into each calling assembly, so a changed value reaches
 * other assemblies only after they are rebuilt. A category passed in a TrackModel becomes the
 * event name in GeneralTracker. GoogleTracker passes it, after AddVersion appends an underscore
 * and the edition, as the category argument of TrackEventAsync. The five int arrays are instance
 * fields, so reading them needs an instance.
 */
using System;

namespace ELLEDEX.Tracker.Model
{
    /// <summary>
    /// Not static, so it can be instantiated; only the array fields need an instance, since const
    /// members belong to the type.
    /// </summary>
    public class TrackConstants
    {
        /// <summary>
        /// Fixed version text; it is not read from the assembly, so it changes only when this line
        /// is edited.
        /// </summary>
        public const string Track_Event_AppVersion = "1.5.0";
        #region Track_Event_Category

        /// <summary>
        /// Category text for new-user events; this region holds the broad groupings that go in a
        /// TrackModel's category, with actions and labels below refining them.
        /// </summary>
        public const string Track_Event_Category_NewUser = "新用户";

        /// <summary>
        /// Category text for user information events.
        /// </summary>
        public const string Track_Event_Category_UserInfo = "用户信息";

        /// <summary>
        /// Category text for milestone events.
        /// </summary>
        public const string Track_Event_Category_Milestone = "里程碑事件";

        /// <summary>
        /// Category text for basic operations.
        /// </summary>
        public const string Track_Event_Category_Operate = "基本操作";

        /// <summary>
        /// Category text for formula events; the Latex regions further down hold the matching
        /// action texts.
        /// </summary>
        public const string Track_Event_Category_Latex = "公式";

        /// <summary>
        /// Category text for export events; the Track_Label_Export constants at the end name where
        /// each export started.
        /// </summary>
        public const string Track_Event_Category_Export = "导出";

        /// <summary>
        /// Category text for viewing VIP pages; the VIPview region below holds actions for the same
        /// flow.
        /// </summary>
        public const string Track_Event_Category_VIPView = "VIP浏览";

        /// <summary>
        /// Category text for VIP purchases; it differs from Track_Event_Action_Purchase only in
        /// letter case, and string comparison is case-sensitive, so the two never match.
        /// </summary>
        public const string Track_Event_Category_VIPPurchase = "VIP购买";

        /// <summary>
        /// Category text for file sync events; the sync success, failure and conflict actions
        /// further down fit under it.
        /// </summary>
        public const string Track_Event_Category_FileSync = "同步功能";

        /// <summary>
        /// The only plain ASCII category here, and the one GoogleTracker uses for both its error
        /// and exception reports. AddVersion turns it into "Exception_" followed by the edition,
        /// e.g. "Exception_X" when GetEdition returns "X". RecordError sends the message as the
        /// action. RecordException sends the edition as the action and the message plus details as
        /// the label.
        /// </summary>
        public const string Track_Event_Category_Exception = "Exception";

        /// <summary>
        /// Category text for other, general use events not covered by the categories above.
        /// </summary>
        public const string Track_Event_Category_Base_Use = "其他";

        #endregion

        #region Track_Event_Action

        /// <summary>
        /// Action text marking a first-time install.
        /// </summary>
        public const string Track_Event_Action_Install = "首次安装用户";

        /// <summary>
        /// Action text marking an install over an earlier version.
        /// </summary>
        public const string Track_Event_Action_Update = "升级安装用户";

        /// <summary>
        /// Action text for A/B test information.
        /// </summary>
        public const string Track_Event_Action_ABTest = "AB测试信息";

        /// <summary>
        /// Action text marking a VIP user.
        /// </summary>
        public const string Track_Event_Action_VIPUser = "VIP用户";

        /// <summary>
        /// Format string with one placeholder; string.Format with 20, a value in
        /// Track_Event_Action_Files_Count, gives 超过20个文件 ("more than 20 files").
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_Format = "超过{0}个文件";

        /// <summary>
        /// Format string with one placeholder; filled with 500, a value in
        /// Track_Event_Action_Nodes_Max_Count, it reads "a single file with more than 500 nodes".
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_Format = "单文件超过{0}个节点";

        /// <summary>
        /// 登录
        /// </summary>
        public const string Track_Event_Action_Login = "登录";

        /// <summary>
        /// 注册
        /// </summary>
        public const string Track_Event_Action_Register = "注册";

        /// <summary>
        /// 使用子图
        /// </summary>
        public const string Track_Event_Action_ContentMap = "使用子图";

        /// <summary>
        /// 使用关系线
        /// </summary>
        public const string Track_Event_Action_Connector = "使用关系线";
        /// <summary>
        /// 使用概括
        /// </summary>
        public const string Track_Event_Action_Bracket = "使用概括";

        /// <summary>
        /// 使用回收站
        /// </summary>
        public const string Track_Event_Action_Recycle = "使用回收站";

        /// <summary>
        /// 新建文件
        /// </summary>
        public const string Track_Event_Action_NewFile = "新建文件";

        /// <summary>
        /// 新建文件夹
        /// </summary>
        public const string Track_Event_Action_NewFolder = "新建文件夹";

        /// <summary>
        /// 文件重命名
        /// </summary>
        public const string Track_Event_Action_FileRename = "文件重命名";
        /// <summary>
        /// 删除文件
        /// </summary>
        public const string Track_Event_Action_FileDelete = "删除文件";

        /// <summary>
        /// 文件上传
        /// </summary>
        public const string Track_Event_Action_FileUpload = "文件上传";

        /// <summary>
        /// Action text for selecting a file.
        /// </summary>
        public const string Track_Event_Action_FileSelect = "文件选择";

        /// <summary>
        /// 复制文件
        /// </summary>
        public const string Track_Event_Action_FileCopy = "文件复制";

        /// <summary>
        /// 粘贴文件
        /// </summary>
        public const string Track_Event_Action_FilePaste = "文件粘贴";

        /// <summary>
        /// 文件展开
        /// </summary>
        public const string Track_Event_Action_FileExpand = "文件展开";

        /// <summary>
        /// 文件收起
        /// </summary>
        public const string Track_Event_Action_FileCollapse = "文件收起";

        #region Canvas

        /// <summary>
        /// 画布新建
        /// </summary>
        public const string Track_Event_Action_MapNew = "画布新建思维导图";

        /// <summary>
        /// 画布下载导图
        /// </summary>
        public const string Track_Event_Action_MapDownload = "画布下载导图";

        /// <summary>
        /// 全部展开导图
        /// </summary>
        public const string Track_Event_Action_MapExpand = "画布节点全部展开";

        /// <summary>
        /// 全部收起导图
        /// </summary>
        public const string Track_Event_Action_MapCollapse = "画布节点全部收起";

        /// <summary>
        /// 全选导图
        /// </summary>
        public const string Track_Event_Action_MapSelectAll = "画布全选节点";

        /// <summary>
        /// 重新载入图片
        /// </summary>
        public const string Track_Event_Action_MapReFetchImage = "画布重新载入图片";

        /// <summary>
        /// 画布复制
        /// </summary>
        public const string Track_Event_Action_MapCopy = "画布复制节点";

        /// <summary>
        /// 画布粘贴
        /// </summary>
        public const string Track_Event_Action_MapPaste = "画布粘贴节点";

        /// <summary>
        /// 画布删除
        /// </summary>
        public const string Track_Event_Action_MapDelete = "画布删除节点";
        /// <summary>
        /// 画布节点剪切
        /// </summary>
        public const string Track_Event_Action_MapCut = "画布节点剪切";

        #endregion



        #region node

        /// <summary>
        /// 新建标注节点
        /// </summary>
        public const string Track_Event_Action_Node_NewLabel = "新建标注节点";

        /// <summary>
        /// 新建表格节点
        /// </summary>
        public const string Track_Event_Action_Node_NewTable = "新建表格节点";


        /// <summary>
        /// 新建图片节点
        /// </summary>
        public const string Track_Event_Action_Node_NewImage = "本地创建图片节点";

        /// <summary>
        /// 摄像头拍照
        /// </summary>
        public const string Track_Event_Action_Node_Photograph = "摄像头拍照创建图片节点";

        /// <summary>
        /// 展开所有子节点
        /// </summary>
        public const string Track_Event_Action_Node_ExpandSubNodes = "展开所有子节点";

        /// <summary>
        /// 收起所有子节点
        /// </summary>
        public const string Track_Event_Action_Node_CollapseAllNodes = "收起所有子节点";

        /// <summary>
        /// 选择所有子节点
        /// </summary>
        public const string Track_Event_Action_Node_Select_All_Child = "选择所有子节点";

        /// <summary>
        /// 图片节点重新选择图片
        /// </summary>
        public const string Track_Event_Action_Node_Image_Select = "图片节点重新选择图片";

        /// <summary>
        /// 图片节点重新加载
        /// </summary>
        public const string Track_Event_Action_Node_Image_Download = "图片节点重新加载图片";

        /// <summary>
        /// 图片节点右旋90度
        /// </summary>
        public const string Track_Event_Action_Node_Image_RotateRight = "图片节点顺时针旋转90度";

        /// <summary>
        /// 图片节点左旋90度
        /// </summary>
        public const string Track_Event_Action_Node_Image_RotateLeft = "图片节点逆时针旋转90度";

        /// <summary>
        /// 找回丢失的节点
        /// </summary>
        public const string Track_Event_Action_Node_Retrive = "找回丢失的节点";
        /// <summary>
        /// 复制
        /// </summary>
        public const string Track_Event_Action_Node_Copy = "复制节点";

        /// <summary>
        /// 节点剪切
        /// </summary>
        public const string Track_Event_Action_Node_Cut = "剪切节点";
        /// <summary>
        /// 粘贴
        /// </summary>
        public const string Track_Event_Action_Node_Paste = "粘贴节点";

        /// <summary>
        /// 删除
        /// </summary>
        public const string Track_Event_Action_Node_Delete = "删除节点";


        /// <summary>
        /// 查找
        /// </summary>
        public const string Track_Event_Action_Node_Find = "查找节点";

        /// <summary>
        /// 创建子图
        /// </summary>
        public const string Track_Event_Action_Node_CreateChildMap = "创建子图";

        /// <summary>
        /// 子节点迁移到子图
        /// </summary>
        public const string Track_Event_Action_Node_MoveAllChildsToChildMap = "将子节点迁移到子图";

        /// <summary>
        /// 跳转到子图
        /// </summary>
        public const string Track_Event_Action_Node_GotoChildMap = "节点上跳转至子图";

        /// <summary>
        /// 添加子图
        /// </summary>
        public const string Track_Event_Action_Node_AddChildMap = "节点上添加子图";

        /// <summary>
        /// 撤销子图
        /// </summary>
        public const string Track_Event_Action_Node_RevokeContentMap = "节点上撤销子图";

        /// <summary>
        /// 清除背景色
        /// </summary>
        public const string Track_Event_Action_Node_Cus_BgColor = "清除节点背景色";

        /// <summary>
        /// 清除前景色
        /// </summary>
        public const string Track_Event_Action_Node_Cus_FgColor = "清除节点前景色";



        /// <summary>
        /// 清除字体相关
        /// </summary>
        public const string Track_Event_Action_Node_Cus_TextAttribute = "清除节点字体字号字体样式";

        /// <summary>
        /// 清除下划线
        /// </summary>
        public const string Track_Event_Action_Node_Cus_UnderLine = "清除节点下划线";
        /// <summary>
        /// 清除删除线
        /// </summary>
        public const string Track_Event_Action_Node_Cus_StrikeThrough = "清除节点删除线";

        /// <summary>
        /// 全部清除
        /// </summary>
        public const string Track_Event_Action_Node_Cus_All = "清除节点所有自定义属性";

        /// <summary>
        /// 插入链接
        /// </summary>
        public const string Track_Event_Action_Node_InsertLink = "插入链接";

        #endregion


        /// <summary>
        /// Action text for editing that ends because Enter was pressed.
        /// </summary>
        public const string Track_Event_Action_EnterToExit = "换行导致结束编辑";


        #region Latex

        /// <summary>
        /// Opens formula mode; its text differs from Track_Event_Action_Latex_SwitchOn below, so
        /// the two are reported as separate actions.
        /// </summary>
        public const string Track_Event_Action_OpenFormulaMode = "打开公式模式";

        /// <summary>
        /// Same text as Track_Event_Action_Latex_SwitchOff below, so events sent with either
        /// constant cannot be told apart by this value.
        /// </summary>
        public const string Track_Event_Action_CloseFormulaMode = "关闭公式模式";

        /// <summary>
        /// Action text for using the formula keyboard.
        /// </summary>
        public const string Track_Event_Action_FormulaKeyboard = "使用公式键盘";

        /// <summary>
        /// Action text for inserting formula content.
        /// </summary>
        public const string Track_Event_Action_InsertFormula = "插入公式内容";

        /// <summary>
        /// Action text for choosing a formula suggestion.
        /// </summary>
        public const string Track_Event_Action_LatexAssociate = "选择公式联想";

        /// <summary>
        /// Action text for opening formula help.
        /// </summary>
        public const string Track_Event_Action_LatexHelp = "使用公式帮助";
        #endregion

        #region Exception

        /// <summary>
        /// Action text for network exceptions; the name is used as spelled.
        /// </summary>
        public const string Track_Event_Action_WebExeption = "网络异常";

        /// <summary>
        /// Action text for local exceptions.
        /// </summary>
        public const string Track_Event_Action_LocalException = "本地异常";

        /// <summary>
        /// Action text for an exception caught by a global handler.
        /// </summary>
        public const string Track_Event_Action_GlobalCatch = "全局异常捕获";

        /// <summary>
        /// Action text for logic errors.
        /// </summary>
        public const string Track_Event_Action_Error = "逻辑错误";

        #endregion

        #region VIPview

        /// <summary>
        /// Action text for entering the VIP page, the first step of the purchase flow in this
        /// region.
        /// </summary>
        public const string Track_Event_Action_Enter = "进入VIP页面";

        /// <summary>
        /// Action text for switching payment method.
        /// </summary>
        public const string Track_Event_Action_ChangePayMode = "切换支付方式";

        /// <summary>
        /// Action text for cancelling payment.
        /// </summary>
        public const string Track_Event_Action_Cancel = "取消支付";

        /// <summary>
        /// Action text for finishing payment.
        /// </summary>
        public const string Track_Event_Action_Finish = "完成支付";

        #endregion

        /// <summary>
        /// Action text for viewing the VIP recommendation page.
        /// </summary>
        public const string Track_Event_Action_AdsView = "查看了VIP推荐页";

        /// <summary>
        /// Action text for closing the VIP recommendation page.
        /// </summary>
        public const string Track_Event_Action_AdsClose = "关闭了VIP推荐页";

        /// <summary>
        /// Action text for choosing to upgrade from the VIP recommendation page.
        /// </summary>
        public const string Track_Event_Action_AdsUpgrade = "立刻升级VIP推荐页";

        /// <summary>
        /// Purchase action text; see the note on Track_Event_Category_VIPPurchase about letter
        /// case.
        /// </summary>
        public const string Track_Event_Action_Purchase = "Vip购买";

        /// <summary>
        /// Holds the same text as Track_Event_Action_SyncSuccess, so the two constants produce
        /// identical events.
        /// </summary>
        public const string Track_Event_Action_SyncFile = "同步成功";


        public const string Track_Event_Action_SyncSuccess = "同步成功";
        /// <summary>
        /// Action text for a failed sync, the counterpart to the success texts above.
        /// </summary>
        public const string Track_Event_Action_SyncFailed = "同步失败";

        /// <summary>
        /// Action text for handling a sync conflict; the HandleConflict actions further down record
        /// which side was chosen.
        /// </summary>
        public const string Track_Event_Action_ConflictHandle = "冲突处理";

        #endregion

        #region Track_Event_Action




        /// <summary>
        /// Action text for linking nodes.
        /// </summary>
        public const string Track_Event_Action_Node_Connect = "节点关联";
        /// <summary>
        /// Action text for creating a summary; its text differs from Track_Event_Action_Bracket, so
        /// the two are counted separately.
        /// </summary>
        public const string Track_Event_Action_Node_Bracket = "创建概要";
        
        #region Latex

        /// <summary>
        /// 公式模式打开
        /// </summary>
        public const string Track_Event_Action_Latex_SwitchOn = "开启公式模式";

        /// <summary>
        /// 公式模式关闭
        /// </summary>
        public const string Track_Event_Action_Latex_SwitchOff = "关闭公式模式";

        /// <summary>
        /// 公式输入完毕回车
        /// </summary>
        public const string Track_Event_Action_Latex_InputComplete = "公式输入完毕";

        /// <summary>
        /// 新公式符号分组输入
        /// </summary>
        public const string Track_Event_Action_Latex_NewLatexGroup = "新建公式符号分组";

        #endregion

        #region Canvas
        /// <summary>
        /// 画布背景色选择相关
        /// </summary>
        public const string Track_Event_Action_Canvas_BgColor_QuickSet = "画布背景色快速设置";
        /// <summary>
        /// 调出面板设置的背景色
        /// </summary>
        public const string Track_Event_Action_Canvas_BgColor_ColorPanel = "画布背景色调色板设置";


        /// <summary>
        /// 连线粗细
        /// </summary>
        public const string Track_Event_Action_Line_Width = "连线粗细";
        /// <summary>
        /// 连线样式
        /// </summary>
        public const string Track_Event_Action_Line_Type = "连线样式";

        /// <summary>
        /// 连线箭头
        /// </summary>
        public const string Track_Event_Action_Line_Arraw = "连线箭头";


        /// <summary>
        /// 连线颜色快速设置
        /// </summary>
        public const string Track_Event_Action_Line_Color_QuickSet = "连线颜色快速设置";

        /// <summary>
        /// 调出面板设置的连线颜色
        /// </summary>
        public const string Track_Event_Action_Line_Color_ColorPanel = "连线颜色调色板设置";



        /// <summary>
        /// 节点连线粗细
        /// </summary>
        public const string Track_Event_Action_Node_Line_Width = "节点连线粗细";
        /// <summary>
        /// 节点连线样式
        /// </summary>
        public const string Track_Event_Action_Node_Line_Type = "节点连线样式";

        /// <summary>
        /// 节点连线箭头
        /// </summary>
        public const string Track_Event_Action_Node_Line_Arraw = "节点连线箭头";


        /// <summary>
        /// 节点连线颜色快速设置
        /// </summary>
        public const string Track_Event_Action_Node_Line_Color_QuickSet = "节点连线颜色快速设置";

        /// <summary>
        /// 调出面板设置的节点连线颜色
        /// </summary>
        public const string Track_Event_Action_Node_Line_Color_ColorPanel = "节点连线颜色调色板设置";


        /// <summary>
        /// 节点背景色快速设置
        /// </summary>
        public const string Track_Event_Action_Node_BgColor_QuickSet = "节点背景色快速设置";

        /// <summary>
        /// 调出面板设置的节点背景色
        /// </summary>
        public const string Track_Event_Action_Node_BgColor_ColorPanel = "节点背景色调色板设置";

        /// <summary>
        /// 节点边框色快速设置
        /// </summary>
        public const string Track_Event_Action_Node_BorderColor_QuickSet = "节点边框色快速设置";

        /// <summary>
        /// 调出面板设置的节点边框色
        /// </summary>
        public const string Track_Event_Action_Node_BorderColor_ColorPanel = "节点边框色调色板设置";

        /// <summary>
        /// 节点边框形状
        /// </summary>
        public const string Track_Event_Action_Node_Border_Type = "节点边框形状";

        /// <summary>
        /// 节点文本前景色快速设置
        /// </summary>
        public const string Track_Event_Action_Node_TextFgColor_QuickSet = "节点文本前景色快速设置";

        /// <summary>
        /// 调出面板设置的节点文本前景色
        /// </summary>
        public const string Track_Event_Action_Node_TextFgColor_ColorPanel = "节点文本前景色调色板设置";

        /// <summary>
        /// 节点文本背景色快速设置
        /// </summary>
        public const string Track_Event_Action_Node_TextBgColor_QuickSet = "节点文本背景色快速设置";

        /// <summary>
        /// 调出面板设置的节点文本背景色
        /// </summary>
        public const string Track_Event_Action_Node_TextBgColor_ColorPanel = "节点文本背景色调色板设置";

        /// <summary>
        /// 文件数统计
        /// </summary>
        public const string Track_Event_Action_Files_Count_Statistic = "文件数统计";

        /// <summary>
        /// 最大节点数统计
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_Statistic = "最大节点数统计";


        /// <summary>
        ///  有图片节点的文件数统计
        /// </summary>
        public const string Track_Event_Action_Image_Files_Count_Statistic = "有图片节点文件数统计";

        /// <summary>
        /// 图片节点总数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_Sum = "总的图片节点数";

        /// <summary>
        /// 最大节点图片数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Max_Count_Statistic = "最大图片节点数统计";

        /// <summary>
        /// 单文件图片节点数超过xx个
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_Format = "单文件图片节点数超过{0}个";

        /// <summary>
        /// 插入重要标记
        /// </summary>
        public const string Track_Event_Action_Flag_Insert = "插入重要标记";

        /// <summary>
        /// 删除重要标记
        /// </summary>
        public const string Track_Event_Action_Flag_Remove = "删除重要标记";

        /// <summary>
        /// 含有重要标记节点的文件数统计
        /// </summary>
        public const string Track_Event_Action_Flag_Files_Count_Statistic = "有标记节点文件数统计";

        /// <summary>
        /// 重要标记节点总数统计
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_Sum = "总的标记节点数";

        /// <summary>
        /// 单文件重要标记总数
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_Format = "单文件重要标记节点数超过{0}个";

        /// <summary>
        /// 新建节点概括
        /// </summary>
        public const string Track_Event_Action_Summary_New_Node = "新建节点概括";

        /// <summary>
        /// 有概括节点的文件数统计
        /// </summary>
        public const string Track_Event_Action_Summary_Files_Count_Statistic = "有概括节点文件数统计";

        /// <summary>
        /// 概括节点总数统计
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_Sum = "总的概括节点数";

        /// <summary>
        /// 单文件概括数目
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_Format = "单文件概括节点数超过{0}个";


        /// <summary>
        /// 新建表格节点
        /// </summary>
        public const string Track_Event_Action_Table_Node_New = "新建表格节点";

        /// <summary>
        /// 插入表格
        /// </summary>
        public const string Track_Event_Action_Table_Node_Insert = "插入表格";

        /// <summary>
        /// 含有表格节点的文件数统计
        /// </summary>
        public const string Track_Event_Action_Table_Node_Files_Count_Statistic = "有表格节点文件数统计";

        /// <summary>
        /// 表格节点总数统计
        /// </summary>
        public const string Track_Event_Action_Table_Nodes_Count_Sum = "总的表格节点数";

        #endregion
        /// <summary>
        /// 移至回收站
        /// </summary>
        public const string Track_Event_Action_Remove_File_To_LocalTrash = "将文件移入本地回收站";

        /// <summary>
        /// 从回收站恢复
        /// </summary>
        public const string Track_Event_Action_Revoke_File_From_LocalTrash = "从本地回收站恢复文件";


        /// <summary>
        /// 手动锁屏
        /// </summary>
        public const string Track_Event_Action_Lock_App_Manual = "应用手动锁屏";

        /// <summary>
        /// 自动锁屏
        /// </summary>
        public const string Track_Event_Action_Lock_App_Auto = "应用自动锁屏";

        /// <summary>
        /// 撤销
        /// </summary>
        public const string Track_Event_Action_Undo = "撤销";

        /// <summary>
        /// 重做
        /// </summary>
        public const string Track_Event_Action_Redo = "重做";

        /// <summary>
        /// 新建流程图
        /// </summary>
        public const string Track_Event_Action_FlowChart_New = "新建流程图";

        /// <summary>
        /// 流程图矩形
        /// </summary>
        public const string Track_Event_Action_FlowChart_Rect = "流程图矩形";


        /// <summary>
        /// 流程图椭圆
        /// </summary>
        public const string Track_Event_Action_FlowChart_Elipse = "流程图椭圆";

        /// <summary>
        /// 流程图菱形
        /// </summary>
        public const string Track_Event_Action_FlowChart_Diamond = "流程图菱形";


        /// <summary>
        /// 流程图标注
        /// </summary>
        public const string Track_Event_Action_FlowChart_Note = "流程图标注";

        /// <summary>
        /// 流程图对齐
        /// </summary>
        public const string Track_Event_Action_FlowChart_Align = "流程图对齐";

        /// <summary>
        /// 节点对齐方式
        /// </summary>
        public const string Track_Event_Action_FlowChart_PosAlign = "节点对齐方式";

        /// <summary>
        /// 节点等距
        /// </summary>
        public const string Track_Event_Action_FlowChart_SpaceSame = "节点等距";



        /// <summary>
        /// 画布上一个
        /// </summary>
        public const string Track_Event_Action_Canvas_PreFile = "画布上一个文件";

        /// <summary>
        /// 画布下一个
        /// </summary>
        public const string Track_Event_Action_Canvas_NextFile = "画布下一个文件";


        /// <summary>
        /// 画布关闭文件
        /// </summary>
        public const string Track_Event_Action_Canvas_Close = "画布关闭文件";
        /// <summary>
        /// 画布左折叠按钮
        /// </summary>
        public const string Track_Event_Action_Canvas_LeftFold = "画布左折叠按钮";

        /// <summary>
        /// 画布右折叠按钮
        /// </summary>
        public const string Track_Event_Action_Canvas_RightFold = "画布右折叠按钮";

        /// <summary>
        /// 放大
        /// </summary>
        public const string Track_Event_Action_Canvas_Enlarge = "放大画布";

        /// <summary>
        /// 缩小
        /// </summary>
        public const string Track_Event_Action_Canvas_Narrow = "缩小画布";


        /// <summary>
        /// 窗口最大化
        /// </summary>
        public const string Track_Event_Action_Window_Maxmum = "窗口最大化";

        /// <summary>
        /// 窗口最小化
        /// </summary>
        public const string Track_Event_Action_Window_Minimum = "窗口最小化";


        /// <summary>
        /// 帮助页面
        /// </summary>
        public const string Track_Event_Action_Help_HelpPage = "帮助页面";

        /// <summary>
        /// 公式指南
        /// </summary>
        public const string Track_Event_Action_Help_ForumGuide = "公式指南";

        /// <summary>
        /// 日志文件
        /// </summary>
        public const string Track_Event_Action_Help_LogFiles = "日志文件";

        /// <summary>
        /// 联系我们
        /// </summary>
        public const string Track_Event_Action_Help_ContactUs = "联系我们";

        /// <summary>
        /// 数据文件
        /// </summary>
        public const string Track_Event_Action_Help_Data = "数据文件";

        /// <summary>
        /// Action text for sending feedback.
        /// </summary>
        public const string Track_Event_Action_Feedback = "意见反馈";

        /// <summary>
        /// Action text for taking a survey.
        /// </summary>
        public const string Track_Event_Action_Survey = "问卷调查";

        /// <summary>
        ///选择皮肤样式
        /// </summary>
        public const string Track_Event_Action_SelectSkinModel = "选择皮肤样式";

        /// <summary>
        ///设置皮肤样式
        /// </summary>
        public const string Track_Event_Action_ChangedSkinModel = "设置皮肤样式";

        /// <summary>
        ///选择皮肤颜色
        /// </summary>
        public const string Track_Event_Action_SelectSkinColor = "选择皮肤颜色";

        /// <summary>
        ///切换皮肤颜色
        /// </summary>
        public const string Track_Event_Action_ChangedSkinColor = "切换皮肤颜色";

        ///<summary>节点修改字体</summary>
        public const string Track_Event_Action_ChangeFontName = "改变节点字体";
        ///<summary>节点修改字号</summary>
        public const string Track_Event_Action_ChangeFontSize = "改变节点字号";
        ///<summary>节点修改对齐方式</summary>
        public const string Track_Event_Action_ChangeAlignment = "改变节点对齐方式";
        ///<summary>节点修改背景颜色</summary>
        public const string Track_Event_Action_ChangeBGColor = "改变节点背景颜色";
        ///<summary>节点修改边框颜色</summary>
        public const string Track_Event_Action_ChangeBDColor = "改变节点边框颜色";
        ///<summary>节点修改文字颜色</summary>
        public const string Track_Event_Action_ChangeTextColor = "改变节点文字颜色";
        ///<summary>节点修改边框</summary>
        public const string Track_Event_Action_ChangeShape = "改变节点边框";

        /// <summary>
        /// 冲突选中上传
        /// </summary>
        public const string Track_Event_Action_HandleConflict_Upload = "冲突上传";

        /// <summary>
        /// 冲突选中下载
        /// </summary>
        public const string Track_Event_Action_HandleConflict_Download = "冲突下载";


        #endregion

        /// <summary>
        /// 统计节点右键截图次数
        /// </summary>
        public const string Track_Label_Export_ClipBoard_Node_RightMouse = "节点右键截图到剪切板";

        /// <summary>
        /// 统计导出pdf次数
        /// </summary>
        public const string Track_Label_Export_PDF_From_Toolbar = "从工具栏导出PDF";


        /// <summary>
        /// 统计导出pdf次数
        /// </summary>
        public const string Track_Label_Export_PDF_From_Canvas_RightMouse = "画布右键导出PDF";
        /// <summary>
        /// 统计导出pdf次数
        /// </summary>
        public const string Track_Label_Export_PDF_From_Node_RightMouse = "节点右键导出PDF";

        /// <summary>
        /// 统计导出图片次数
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Toolbar = "从工具栏截图";

        /// <summary>
        /// 统计导出图片次数
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Canvas_RightMouse = "画布右键截图";
        /// <summary>
        /// 统计导出图片次数
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Node_RightMouse = "节点右键截图";

        /// <summary>
        /// 统计导出图片次数
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityNormal = "普通画质";
        /// <summary>
        /// High-definition export quality label, one step above
        /// Track_Label_Export_IMAGE_QualityNormal.
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityMiddle = "高清画质";
        /// <summary>
        /// Highest export quality label of the three.
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityHigh = "超清画质";

        /// <summary>
        /// Print label with no source; the following print labels name the toolbar, canvas or node
        /// menu.
        /// </summary>
        public const string Track_Label_Export_Print = "打印";

        /// <summary>
        /// 打印pdf次数
        /// </summary>
        public const string Track_Label_Export_Print_From_Toolbar = "从工具栏打印";


        /// <summary>
        /// 打印pdf次数
        /// </summary>
        public const string Track_Label_Export_Print_From_Canvas_RightMouse = "画布右键打印";
        /// <summary>
        /// 打印pdf次数
        /// </summary>
        public const string Track_Label_Export_Print_From_Node_RightMouse = "节点右键打印";

        /// <summary>
        /// 统计导出mkr文件
        /// </summary>
        public const string Track_Label_Export_MKR_From_Toolbar = "从工具栏导出MKR";

        /// <summary>
        /// 统计导出mkr文件次数
        /// </summary>
        public const string Track_Label_Export_MKR_From_FileList = "从文件列表导出MKR";


        /// <summary>
        /// 统计导出mkr次数
        /// </summary>
        public const string Track_Label_Export_MKR_From_Canvas_RightMouse = "画布右键导出MKR";
        /// <summary>
        /// 统计导出mkr次数
        /// </summary>
        public const string Track_Label_Export_MKR_From_Node_RightMouse = "节点右键导出MKR";

        /// <summary>
        /// 统计导入mkr次数
        /// </summary>
        public const string Track_Label_Import_MKR_From_FileList = "节点右键导入MKR";

        /// <summary>
        /// Ascending thresholds, ten values from 5 to 200; a count of 45 is greater than the first
        /// six (5 through 40) and below the rest.
        /// </summary>
        public int[] Track_Event_Action_Files_Count = { 5, 10, 20, 30, 40, 50, 60, 80, 100, 200 };
        /// <summary>
        /// Eight ascending thresholds; the step from 600 to 10000 leaves no value between them, so
        /// a file of 5000 nodes exceeds only the first seven.
        /// </summary>
        public int[] Track_Event_Action_Nodes_Max_Count = { 50, 100, 200, 300, 400, 500, 600, 10000 };
        /// <summary>
        /// Seven ascending thresholds for image node counts, from 5 to 100; they fit
        /// Track_Event_Action_Image_Nodes_Count_MoreThan_Format.
        /// </summary>
        public int[] Track_Event_Action_Image_Nodes_Count = { 5, 10, 20, 30, 40, 50, 100 };
        /// <summary>
        /// Five ascending thresholds for flagged node counts; they fit
        /// Track_Event_Action_Flag_Nodes_Count_Format.
        /// </summary>
        public int[] Track_Event_Action_Flag_Nodes_Count = { 2, 5, 10, 20, 30 };
        /// <summary>
        /// Same five values as the flag array, yet a separate array, so changing one leaves the
        /// other as it is.
        /// </summary>
        public int[] Track_Event_Action_Summary_Nodes_Count = { 2, 5, 10, 20, 30};


        #region google Track parameter
        /// <summary>
        /// Lowercase ASCII event name, unlike the Chinese display texts above.
        /// </summary>
        public const string Track_Event_Purchase = "purchase";

        /// <summary>
        /// Event name in underscore style, also ASCII.
        /// </summary>
        public const string Track_Event_WM_Launch = "wm_launch_event";
        #endregion

        #region 文件操作
        /// <summary>
        /// Text for entering a page; Page_Base_Exit holds the matching leave text.
        /// </summary>
        public const string Page_Base_Enter = "进入页面";

        /// <summary>
        /// Text for leaving a page, the counterpart of Page_Base_Enter.
        /// </summary>
        public const string Page_Base_Exit = "离开页面";
        #endregion
    }
    
}
