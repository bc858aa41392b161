using System;

namespace ELLEDEX.Tracker
{
    /// <summary>
    /// Category, action and label texts for the tracked events. Several actions share the same
    /// text, so those actions cannot be told apart on the server.
    /// </summary>
    public class GoogleTrackConstants
    {
        //Category

        /// <summary>
        /// 新用户
        /// </summary>
        public const string Track_Event_Category_NewUser = "新用户";

        /// <summary>
        /// 用户信息
        /// </summary>
        public const string Track_Event_Category_UserInfo = "用户信息";

        /// <summary>
        /// 里程碑事件
        /// </summary>
        public const string Track_Event_Category_Milestone = "里程碑事件";

        /// <summary>
        /// 基本操作
        /// </summary>
        public const string Track_Event_Category_Operate = "基本操作";

        /// <summary>
        /// 公式
        /// </summary>
        public const string Track_Event_Category_Latex = "公式";

        /// <summary>
        /// 导出
        /// </summary>
        public const string Track_Event_Category_Export = "导出";

        /// <summary>
        /// VIP浏览
        /// </summary>
        public const string Track_Event_Category_VIPView = "VIP浏览";

        /// <summary>
        /// VIP购买
        /// </summary>
        public const string Track_Event_Category_VIPPurchase = "VIP购买";

        /// <summary>
        /// 同步功能
        /// </summary>
        public const string Track_Event_Category_FileSync = "同步功能";

        /// <summary>
        /// 异常
        /// </summary>
        public const string Track_Event_Category_Exception = "Exception";

        /// <summary>
        /// 基础用途
        /// </summary>
        public const string Track_Event_Category_Base_Use = "其他";

        //Action

        public const string Track_Event_Action_Install= "首次安装用户";
        /// <summary>
        /// Paired with Track_Event_Action_Install to tell a first install from an upgrade; the
        /// value text is what the server groups by.
        /// </summary>
        public const string Track_Event_Action_Update = "升级安装用户";
        /// <summary>
        /// Only the action name lives here; the test detail goes with the event.
        /// </summary>
        public const string Track_Event_Action_ABTest = "AB测试信息";
        /// <summary>
        /// Action text used to mark a user as VIP.
        /// </summary>
        public const string Track_Event_Action_VIPUser = "VIP用户";


        #region Files and Nodes
        /// <summary>
        /// 超过5个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_5 = "超过5个文件";
        /// <summary>
        /// 超过10个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_10 = "超过10个文件";
        /// <summary>
        /// 超过20个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_20 = "超过20个文件";
        /// <summary>
        /// 超过30个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_30 = "超过30个文件";
        /// <summary>
        /// 超过40个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_40 = "超过40个文件";
        /// <summary>
        /// 超过50个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_50 = "超过50个文件";
        /// <summary>
        /// 超过60个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_60 = "超过60个文件";
        /// <summary>
        /// 超过80个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_80 = "超过80个文件";
        /// <summary>
        /// 超过100个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_100 = "超过100个文件";
        /// <summary>
        /// 超过200个文件
        /// </summary>
        public const string Track_Event_Action_Files_Count_MoreThan_200 = "超过200个文件";
        /// <summary>
        /// 单文件超过50个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_50 = "单文件超过50个节点";
        /// <summary>
        /// 单文件超过100个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_100 = "单文件超过100个节点";
        /// <summary>
        /// 单文件超过200个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_200 = "单文件超过200个节点";
        /// <summary>
        /// 单文件超过300个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_300 = "单文件超过300个节点";
        /// <summary>
        /// 单文件超过400个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_400 = "单文件超过400个节点";
        /// <summary>
        /// 单文件超过500个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_500 = "单文件超过500个节点";

        /// <summary>
        /// 单文件超过600个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_600 = "单文件超过600个节点";

        /// <summary>
        /// 单文件超过1000个节点
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_MoreThan_1000 = "单文件超过1000个节点";
        #endregion

        #region NewUser

        /// <summary>
        /// 登录
        /// </summary>
        public const string Track_Event_Action_Login = "登录";
        /// <summary>
        /// 注册
        /// </summary>
        public const string Track_Event_Action_Register = "注册";

        #endregion

        #region Operate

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
        /// 新建流程图
        /// </summary>
        public const string Track_Event_Action_Create_FlowChart = "新建流程图";

        /// <summary>
        /// 插入图片
        /// </summary>
        public const string Track_Event_Action_InsertImage = "插入图片";
        /// <summary>
        /// 插入表格
        /// </summary>
        public const string Track_Event_Action_InsertTable= "插入表格";

        /// <summary>
        /// 节点插入链接
        /// </summary>
        public const string Track_Event_Action_InsertLink = "插入链接";
        /// <summary>
        /// 换行结束编辑
        /// </summary>
        public const string Track_Event_Action_EnterToExit = "换行导致结束编辑";
        /// <summary>
        /// 使用帮助
        /// </summary>
        public const string Track_Event_Action_Help = "使用帮助";
        /// <summary>
        /// 改变背景颜色
        /// </summary>
        public const string Track_Event_Action_MapBackground = "改变画布背景颜色";
        /// <summary>
        /// 改变节点背景颜色
        /// </summary>
        public const string Track_Event_Action_NodeBackground = "改变节点背景颜色";
        /// <summary>
        /// 改变边框
        /// </summary>
        public const string Track_Event_Action_NodeBorder = "改变节点边框颜色";
        /// <summary>
        /// 改变前标颜色
        /// </summary>
        public const string Track_Event_Action_NodeForeground = "改变节点文本颜色";

        /// <summary>
        /// 切换皮肤
        /// </summary>
        public const string Track_Event_Action_SkinChanged = "切换皮肤";

        /// <summary>
        /// 打印
        /// </summary>
        public const string Track_Event_Action_Print = "打印";
        #endregion

        #region Feedback

        /// <summary>
        /// 意见反馈
        /// </summary>
        public const string Track_Event_Action_Feedback = "意见反馈";
        /// <summary>
        /// 问卷调查
        /// </summary>
        public const string Track_Event_Action_Survey= "问卷调查";
        #endregion

        #region Latex

        /// <summary>
        /// 公式模式
        /// </summary>
        public const string Track_Event_Action_OpenFormulaMode = "打开公式模式";
        /// <summary>
        /// 关闭公式模式
        /// </summary>
        public const string Track_Event_Action_CloseFormulaMode = "关闭公式模式";
        /// <summary>
        /// 公式键盘
        /// </summary>
        public const string Track_Event_Action_FormulaKeyboard = "使用公式键盘";
        /// <summary>
        /// 公式内容的插入
        /// </summary>
        public const string Track_Event_Action_InsertFormula = "插入公式内容";
        /// <summary>
        /// 公式联想
        /// </summary>
        public const string Track_Event_Action_LatexAssociate = "选择公式联想";

        #endregion

        #region Export
        /// <summary>
        /// 导出PDF
        /// </summary>
        public const string Track_Event_Action_Export_PDF = "导出为PDF";

        /// <summary>
        /// 导出图片
        /// </summary>
        public const string Track_Event_Action_Export_Image = "截图";

        /// <summary>
        /// 导出MKR
        /// </summary>
        public const string Track_Event_Action_Export_MKR = "导出为MKR文件";

        #endregion

        #region Exception

        /// <summary>
        /// 网络异常
        /// </summary>
        public const string Track_Event_Action_WebExeption = "网络异常";

        /// <summary>
        /// 本地异常
        /// </summary>
        public const string Track_Event_Action_LocalException = "本地异常";
        /// <summary>
        /// 全局异常捕获
        /// </summary>
        public const string Track_Event_Action_GlobalCatch = "全局异常捕获";

        /// <summary>
        /// 逻辑错误
        /// </summary>
        public const string Track_Event_Action_Error = "逻辑错误";
        #endregion

        #region VIP

        /// <summary>
        /// 进入VIP页面
        /// </summary>
        public const string Track_Event_Action_Enter= "进入VIP页面";
        /// <summary>
        /// 切换支付方式
        /// </summary>
        public const string Track_Event_Action_ChangePayMode = "切换支付方式";
        /// <summary>
        /// 取消支付
        /// </summary>
        public const string Track_Event_Action_Cancel= "取消支付";
        /// <summary>
        /// 完成支付
        /// </summary>
        public const string Track_Event_Action_Finish= "完成支付";

        /// <summary>
        /// VIP推荐位查看
        /// </summary>
        public const string Track_Event_Action_AdsView= "查看了VIP推荐页";

        /// <summary>
        /// VIP推荐位关闭
        /// </summary>
        public const string Track_Event_Action_AdsClose = "关闭了VIP推荐页";

        /// <summary>
        /// 支付成功
        /// </summary>
        public const string Track_Event_Action_Purchase= "Vip购买";

        #endregion

        #region Sync

        /// <summary>
        /// 文件同步成功
        /// </summary>
        public const string Track_Event_Action_SyncFile= "同步成功";

        /// <summary>
        /// 同步成功
        /// </summary>
        public const string Track_Event_Action_SyncSuccess= "同步成功";

        /// <summary>
        /// Shares its text pattern with the two entries above it. Those two have the same value
        /// "同步成功", so a file sync and a general sync success come in as one action.
        /// </summary>
        public const string Track_Event_Action_SyncFailed= "同步失败";
        /// <summary>
        /// 文件同步冲突处理
        /// </summary>
        public const string Track_Event_Action_ConflictHandle= "冲突处理";

        #endregion

        #region BaiduTj

        #region Node Function Use

        /// <summary>
        /// 节点关联使用
        /// </summary>
        public const string Track_Event_Action_Node_Connect = "节点关联";

        /// <summary>
        /// 创建概要
        /// </summary>
        public const string Track_Event_Action_Node_Bracket = "创建概要";

        #endregion

        #region Latex
        /// <summary>
        /// 公式模式开启
        /// </summary>
        public const string Track_Event_Action_Latex_SwitchOn = "开启公式模式";

        /// <summary>
        /// 公式模式关闭
        /// </summary>
        public const string Track_Event_Action_Latex_SwitchOff = "关闭公式模式";
        /// <summary>
        /// 公式输入完成
        /// </summary>
        public const string Track_Event_Action_Latex_InputComplete = "公式输入完毕";

        /// <summary>
        /// 新建公式分组
        /// </summary>
        public const string Track_Event_Action_Latex_NewLatexGroup = "新建公式符号分组";

        #endregion

        #region 节点样式修改使用
        /// <summary>
        /// 画布背景色快捷设置
        /// </summary>
        public const string Track_Event_Action_Canvas_BgColor_QuickSet = "画布背景色快速设置";

        /// <summary>
        /// 画布背景色,使用调色板设置
        /// </summary>

        public const string Track_Event_Action_Canvas_BgColor_Set_From_ColorPanel = "画布背景色调色板设置";

        /// <summary>
        /// 节点连线颜色快捷设置
        /// </summary>
        public const string Track_Event_Action_LineColor_QuickSet = "节点连线颜色快速设置";

        /// <summary>
        /// 节点连线颜色,使用调色板设置
        /// </summary>
        public const string Track_Event_Action_LineColor_Set_From_ColorPanel = "节点连线颜色调色板设置";

        /// <summary>
        /// 节点背景色快捷设置
        /// </summary>
        public const string Track_Event_Action_Node_BgColor_QuickSet = "节点背景色快速设置";

        /// <summary>
        /// 节点背景色,使用调色板设置
        /// </summary>
        public const string Track_Event_Action_Node_BgColor_Set_From_ColorPanel = "节点背景色调色板设置";

        /// <summary>
        /// 节点边框颜色快捷设置
        /// </summary>
        public const string Track_Event_Action_Node_BorderColor_QuickSet = "节点边框色快速设置";

        /// <summary>
        /// 节点边框颜色,使用调色板设置
        /// </summary>
        public const string Track_Event_Action_Node_BorderColor_Set_From_ColorPanel = "节点边框色调色板设置";

        /// <summary>
        /// 节点文本前景色,使用快捷设置
        /// </summary>
        public const string Track_Event_Action_Node_TextFgColor_QuickSet = "节点文本前景色快速设置";

        /// <summary>
        /// 节点文本前景色,使用调色板设置
        /// </summary>
        public const string Track_Event_Action_Node_TextFgColor_Set_From_ColorPanel = "节点文本前景色调色板设置";
        /// <summary>
        /// 节点文本背景色,使用快捷设置
        /// </summary>
        public const string Track_Event_Action_Node_TextBgColor_QuickSet = "节点文本背景色快速设置";

        /// <summary>
        /// 节点文本背景色,使用调色板设置
        /// </summary>
        public const string Track_Event_Action_Node_TextBgColor_Set_From_ColorPanel = "节点文本背景色调色板设置";

        /// <summary>
        /// 画布套装切换
        /// </summary>
        public const string Track_Event_Action_Map_Skin_Switch = "导图皮肤套装切换";

        #endregion
        #region 图片节点统计

        /// <summary>
        /// 文件总数统计
        /// </summary>
        public const string Track_Event_Action_Files_Count_Statistic = "文件数统计";

        /// <summary>
        /// 最大节点数统计
        /// </summary>
        public const string Track_Event_Action_Nodes_Max_Count_Statistic = "最大节点数统计";

        /// <summary>
        /// 有图片节点文件数统计
        /// </summary>
        public const string Track_Event_Action_Image_Files_Count_Statistic = "有图片节点文件数统计";
        /// <summary>
        /// 总的图片节点数
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_Sum = "总的图片节点数";
        /// <summary>
        /// 单文件图片节点数最大值
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Max_Count_Statistic = "最大图片节点数统计";
        /// <summary>
        /// 单文件图片节点数超过5个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_5 = "单文件图片节点数超过5个";
        /// <summary>
        /// 单文件图片节点数超过10个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_10 = "单文件图片节点数超过10个";
        /// <summary>
        /// 单文件图片节点数超过20个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_20 = "单文件图片节点数超过20个";
        /// <summary>
        /// 单文件图片节点数超过30个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_30 = "单文件图片节点数超过30个";
        /// <summary>
        /// 单文件图片节点数超过40个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_40 = "单文件图片节点数超过40个";
        /// <summary>
        /// 单文件图片节点数超过50个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_50 = "单文件图片节点数超过50个";
        /// <summary>
        /// 单文件图片节点数超过100个数统计
        /// </summary>
        public const string Track_Event_Action_Image_Nodes_Count_MoreThan_100 = "单文件图片节点数超过100个";
        #endregion

        #region 重要标记统计


        /// <summary>
        /// 新建节点重要标记
        /// </summary>
        public const string Track_Event_Action_New_Flag_Node = "新建节点重要标记";

        /// <summary>
        /// 有重要标记节点文件数统计
        /// </summary>
        public const string Track_Event_Action_Flag_Files_Count_Statistic = "有标记节点文件数统计";
        /// <summary>
        /// 总的标记节点数
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_Sum = "总的标记节点数";
        /// <summary>
        /// 单文件标记节点数超过2个
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_MoreThan_2 = "单文件重要标记节点数超过2个";

        /// <summary>
        /// 单文件标记节点数超过5个
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_MoreThan_5 = "单文件重要标记节点数超过5个";
        /// <summary>
        /// 单文件标记节点数超过10个
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_MoreThan_10 = "单文件重要标记节点数超过10个";
        /// <summary>
        /// 单文件标记节点数超过20个
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_MoreThan_20 = "单文件重要标记节点数超过20个";
        /// <summary>
        /// 单文件标记节点数超过30个
        /// </summary>
        public const string Track_Event_Action_Flag_Nodes_Count_MoreThan_30 = "单文件重要标记节点数超过30个";
        #endregion

        #region 节点概括统计


        /// <summary>
        /// 新建节点概括
        /// </summary>
        public const string Track_Event_Action_New_Summary_Node = "新建节点概括";

        /// <summary>
        /// 有概括节点文件数统计
        /// </summary>
        public const string Track_Event_Action_Summary_Files_Count_Statistic = "有概括节点文件数统计";
        /// <summary>
        /// 总的概括节点数
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_Sum = "总的概括节点数";
        /// <summary>
        /// 单文件概括节点数超过2个
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_MoreThan_2 = "单文件概括节点数超过2个";

        /// <summary>
        /// 单文件概括节点数超过5个
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_MoreThan_5 = "单文件概括节点数超过5个";
        /// <summary>
        /// 单文件概括节点数超过10个
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_MoreThan_10 = "单文件概括节点数超过10个";
        /// <summary>
        /// 单文件概括节点数超过20个
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_MoreThan_20 = "单文件概括节点数超过20个";
        /// <summary>
        /// 单文件概括节点数超过30个
        /// </summary>
        public const string Track_Event_Action_Summary_Nodes_Count_MoreThan_30 = "单文件概括节点数超过30个";
        #endregion

        #region 表格节点统计


        /// <summary>
        /// 新建表格节点
        /// </summary>
        public const string Track_Event_Action_New_Table_Node = "新建表格节点";


        /// <summary>
        /// 有表格节点文件数统计
        /// </summary>
        public const string Track_Event_Action_Table_Node_Files_Count_Statistic = "有表格节点文件数统计";
        /// <summary>
        /// 总的表格节点数
        /// </summary>
        public const string Track_Event_Action_Table_Nodes_Count_Sum = "总的表格节点数";
        #endregion

        #region 节点超链接
        /// <summary>
        /// 新建节点链接
        /// </summary>
        public const string Track_Event_Action_New_Node_Link = "新建节点链接";
        #endregion

        #region 在应用中找回隐藏的节点
        /// <summary>
        /// 找回已经丢失的节点
        /// </summary>
        public const string Track_Event_Action_Findback_Lost_Node = "找回丢失的节点";
        #endregion

        #region 本地回收站
        /// <summary>
        /// 将文件移入本地本地回收站的次数统计
        /// </summary>
        public const string Track_Event_Action_Remove_File_To_LocalTrash = "将文件移入本地回收站";
        /// <summary>
        /// 将文件从本地回收站恢复次数统计
        /// </summary>
        public const string Track_Event_Action_Revoke_File_From_LocalTrash = "从本地回收站恢复文件";

        #endregion

        #region 手动与自动锁屏使用次数统计
        /// <summary>
        /// 手动锁屏
        /// </summary>
        public const string Track_Event_Action_Lock_App_Manual = "应用手动锁屏";
        /// <summary>
        /// 自动锁屏
        /// </summary>
        public const string Track_Event_Action_Lock_App_Auto = "应用自动锁屏";


        #endregion

        #region 打印功能
        /// <summary>
        /// 文本模式打印
        /// </summary>
        public const string Track_Event_Action_Print_TextFlow = "文本模式打印";
        /// <summary>
        /// 图形模式打印
        /// </summary>
        public const string Track_Event_Action_Print_Graph = "图形模式打印";
        #endregion  

        #endregion

        #region Menu Operate

        /// <summary>
        /// 撤销
        /// </summary>
        public const string Track_Event_Action_Undo = "撤销";

        /// <summary>
        /// 恢复
        /// </summary>
        public const string Track_Event_Action_Redo = "重做";

        /// <summary>
        /// 流程图矩形
        /// </summary>
        public const string Track_Event_Action_FlowChart_Rect = "矩形";

        /// <summary>
        /// 流程图椭圆
        /// </summary>
        public const string Track_Event_Action_FlowChart_Elipse = "椭圆";

        /// <summary>
        /// 流程图菱形
        /// </summary>
        public const string Track_Event_Action_FlowChart_Diamond = "菱形";

        /// <summary>
        /// 流程图标注
        /// </summary>
        public const string Track_Event_Action_FlowChart_Note = "标注";

        /// <summary>
        /// 流程图对齐
        /// </summary>
        public const string Track_Event_Action_FlowChart_Alignment = "对齐";

        /// <summary>
        /// 上一个文件
        /// </summary>
        public const string Track_Event_Action_Canvas_PreFile = "上一个文件";
        /// <summary>
        /// 下一个文件
        /// </summary>
        public const string Track_Event_Action_Canvas_NextFile = "下一个文件";

        /// <summary>
        /// 新建导图
        /// </summary>
        public const string Track_Event_Action_Create_Map = "新建思维导图";
        /// <summary>
        /// 新建文件夹
        /// </summary>
        public const string Track_Event_Action_Create_Folder = "新建文件夹";

        /// <summary>
        /// 复制节点
        /// </summary>
        public const string Track_Event_Action_Node_Copy = "复制节点";
        /// <summary>
        /// 剪切节点
        /// </summary>
        public const string Track_Event_Action_Node_Clip = "剪切节点";

        /// <summary>
        /// 粘贴节点
        /// </summary>
        public const string Track_Event_Action_Node_Paste = "粘贴节点";

        /// <summary>
        /// 删除节点
        /// </summary>
        public const string Track_Event_Action_Node_Delete = "删除节点";

        /// <summary>
        /// 查找节点
        /// </summary>
        public const string Track_Event_Action_Node_Find = "查找节点";

        /// <summary>
        /// 放大画布
        /// </summary>
        public const string Track_Event_Action_Canvas_Enlarge = "放大画布";
        /// <summary>
        /// 缩小画布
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
        public const string Track_Event_Action_Help_ForumGuide= "公式指南";

        /// <summary>
        /// 日志文件
        /// </summary>
        public const string Track_Event_Action_Help_LogFiles= "日志文件";
        /// <summary>
        /// 联系交流群
        /// </summary>
        public const string Track_Event_Action_Help_QQGroup= "QQ交流群";

        /// <summary>
        /// Same text as Track_Event_Action_SkinChanged, so both constants count as one action on
        /// the server.
        /// </summary>
        public const string Track_Event_Action_ChangeSkin = "切换皮肤";
        /// <summary>
        /// Font name and font size are separate actions, so a change that sets both needs two
        /// events.
        /// </summary>
        public const string Track_Event_Action_ChangeFontName= "改变节点字体";
        public const string Track_Event_Action_ChangeFontSize = "改变节点字号";
        public const string Track_Event_Action_ChangeAlignment = "改变节点对齐方式";
        /// <summary>
        /// Same text as Track_Event_Action_NodeBackground, so both constants land on one action.
        /// </summary>
        public const string Track_Event_Action_ChangeBGColor = "改变节点背景颜色";
        /// <summary>
        /// Same text as Track_Event_Action_NodeBorder; the two are not told apart on the server.
        /// </summary>
        public const string Track_Event_Action_ChangeBDColor = "改变节点边框颜色";
        /// <summary>
        /// Its text differs from Track_Event_Action_NodeForeground ("文字" against "文本"), so these
        /// two count as separate actions.
        /// </summary>
        public const string Track_Event_Action_ChangeTextColor = "改变节点文字颜色";
        /// <summary>
        /// Named shape, but the text is the border one; it differs from the border color texts only
        /// by the missing word for color.
        /// </summary>
        public const string Track_Event_Action_ChangeShape = "改变节点边框";
        /// <summary>
        /// Counts undoing a content map on its own, apart from the general Undo action.
        /// </summary>
        public const string Track_Event_Action_Revoke_ContentMap = "撤销子图";
        /// <summary>
        /// Its text differs from Track_Event_Action_Help, so the two count separately.
        /// </summary>
        public const string Track_Event_Action_ViewHelp= "查看帮助";

        /// <summary>
        /// 登录
        /// </summary>
        public const string Track_Event_Action_View_Login= "登录";
        /// <summary>
        /// Same text as Track_Event_Action_Register, and View_Login matches
        /// Track_Event_Action_Login, so view events and real ones fall under one action name.
        /// </summary>
        public const string Track_Event_Action_View_Register = "注册";
        /// <summary>
        /// Its text differs from Track_Event_Action_CloseFormulaMode and Latex_SwitchOff, so
        /// exiting formula mode is counted under two names depending on which constant is used.
        /// </summary>
        public const string Track_Event_Action_CloseFormula= "退出公式模式";

        /// <summary>
        /// Its text differs from Track_Event_Action_Export_PDF ("导出为PDF"), so the two count apart.
        /// </summary>
        public const string Track_Event_Action_ExportPDF= "导出PDF";
        /// <summary>
        /// Lower-case "mkr" here against "MKR" in Track_Event_Action_Export_MKR; the server
        /// compares the text exactly, so these are separate actions.
        /// </summary>
        public const string Track_Event_Action_ExportFile= "导出mkr文件";
        /// <summary>
        /// Same text as Track_Event_Action_Export_Image, so both land on one action.
        /// </summary>
        public const string Track_Event_Action_ExportPNG= "截图";

        /// <summary>
        /// 冲突上传
        /// </summary>
        public const string Track_Event_Action_HandleConflict_Upload = "冲突上传";

        /// <summary>
        /// 冲突下载
        /// </summary>
        public const string Track_Event_Action_HandleConflict_Download = "冲突下载";
        #endregion

        #region Label 作用追踪

        //export pdf
        /// <summary>
        /// 从工具栏导出PDF
        /// </summary>
        public const string Track_Label_Export_PDF_From_Toolbar = "从工具栏导出PDF";

        /// <summary>
        /// 画布右键导出PDF
        /// </summary>
        public const string Track_Label_Export_PDF_From_Canvas_RightMouse = "画布右键导出PDF";


        /// <summary>
        /// 节点右键导出PDF
        /// </summary>
        public const string Track_Label_Export_PDF_From_Node_RightMouse = "节点右键导出PDF";

        //export screenshot image

        /// <summary>
        /// 从工具栏截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Toolbar = "从工具栏截图";

        /// <summary>
        /// 画布右键截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Canvas_RightMouse = "画布右键截图";

        /// <summary>
        /// 节点右键截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_From_Node_RightMouse = "节点右键截图";

        /// <summary>
        /// 普通窗口截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityNormal= "普通画质";
        
        /// <summary>
        /// 高清窗口截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityMiddle = "高清画质";
        /// <summary>
        /// 超清窗口截图
        /// </summary>
        public const string Track_Label_Export_IMAGE_QualityHigh = "超清画质";

        //export print

        /// <summary>
        /// 从工具栏打印
        /// </summary>
        public const string Track_Label_Export_Print_From_Toolbar = "从工具栏打印";

        /// <summary>
        /// 画布右键打印
        /// </summary>
        public const string Track_Label_Export_Print_From_Canvas_RightMouse = "画布右键打印";

        /// <summary>
        /// 节点右键打印
        /// </summary>
        public const string Track_Label_Export_Print_From_Node_RightMouse = "节点右键打印";

        //export mkr

        /// <summary>
        /// 从工具栏导出MKr
        /// </summary>
        public const string Track_Label_Export_MKR_From_Toolbar = "从工具栏导出MKR";
        /// <summary>
        /// 从文件列表导出MKr
        /// </summary>
        public const string Track_Label_Export_MKR_From_FileList = "从文件列表导出MKR";


        /// <summary>
        /// 画布右键导出MKr
        /// </summary>
        public const string Track_Label_Export_MKR_From_Canvas_RightMouse = "画布右键导出MKR";


        /// <summary>
        /// 节点右键导出MKr
        /// </summary>
        public const string Track_Label_Export_MKR_From_Node_RightMouse = "节点右键导出MKR";


        /// <summary>
        /// 导图皮肤套装更换提示
        /// </summary>
        public const string Track_Label_MapSkin_Switch_Alert_SelectionType = "皮肤套装更换弹窗选择";
        /// <summary>
        /// 导图皮肤套装选择
        /// </summary>

        public const string Track_Label_MapSki_Switch_Skin_Selected = "皮肤套装选择";
        #endregion
    }
}
