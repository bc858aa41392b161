namespace ELLEDEX.Tracker
{
    /// <summary>
    /// Static strings, not constants, so any code can reassign them at run time. The values are the
    /// Chinese names the event is recorded under, so changing one starts a new event name on the
    /// tracking server.
    /// </summary>
    public class EventType
    {
        /// <summary>
        /// 模板视图选择-界面
        /// </summary>
        public static string Event_RunApp_ShowModel = "模板视图选择-界面";
        /// <summary>
        /// 选择模板-按钮
        /// </summary>
        public static string Event_ChooseModel_ClickBtn = "选择模板-按钮";
        /// <summary>
        /// 主界面-界面
        /// </summary>
        public static string Event_RunApp_Successed_ShowMainForm = "主界面-界面";
        /// <summary>
        /// 新建文件夹-按钮
        /// </summary>
        public static string Event_Create_Folder_ClickBtn = "新建文件夹-按钮";
        /// <summary>
        /// 创建新文件-按钮
        /// </summary>
        public static string Event_Create_File = "创建新文件-按钮";
        /// <summary>
        /// 创建子图-成功状态
        /// </summary>
        public static string Event_Create_ChildFile = "创建子图-成功状态";
        /// <summary>
        /// 从云端下载-成功状态
        /// </summary>
        public static string Event_DownLoad_Successed = "从云端下载-成功状态";
        /// <summary>
        /// 从云端下载-失败状态
        /// </summary>
        public static string Event_DownLoad_Defeat = "从云端下载-失败状态";
        /// <summary>
        /// 导出当前文件成功状态
        /// </summary>
        public static string Event_Export_CurrFile = "导出当前文件成功状态";
        /// <summary>
        /// 截图导出-按钮
        /// </summary>
        public static string Event_Export_Screenshot = "截图导出-按钮";
        /// <summary>
        /// 打印-成功状态
        /// </summary>
        public static string Event_Print_Sucessed = "打印-成功状态";
        /// <summary>
        /// 导入文件-成功状态
        /// </summary>
        public static string Event_Import_Sucessed = "导入文件-成功状态";
        /// <summary>
        /// 分享-成功状态
        /// </summary>
        public static string Event_Share = "分享-成功状态";
        /// <summary>
        /// 创建子节点-按钮
        /// </summary>
        public static string Event_Cteate_NormalNode_ClickBtn = "创建子节点-按钮";
        /// <summary>
        /// 创建图片节点-按钮
        /// </summary>
        public static string Event_Cteate_ImageNode_ClickBtn = "创建图片节点-按钮";
        /// <summary>
        /// 创建标注节点-按钮
        /// </summary>
        public static string Event_Create_LableNode_ClickBtn = "创建标注节点-按钮";
        /// <summary>
        /// 创建任意节点-按钮
        /// </summary>
        public static string Event_Create_Node_ClickBtn = "创建任意节点-按钮";
        /// <summary>
        /// 拖动节点-调整位置成功
        /// </summary>
        public static string Event_DragNode_Sort_Successed = "拖动节点-调整位置成功";
        /// <summary>
        /// 拖动节点-成为子节点成功
        /// </summary>
        public static string Event_DragNode_BeChild_Successed = "拖动节点-成为子节点成功";
        /// <summary>
        /// 隐藏（展开）子节点-按钮
        /// </summary>
        public static string Event_ExpandNode = "隐藏（展开）子节点-按钮";
        /// <summary>
        /// 导出导出为*.mkr
        /// </summary>
        public static string Event_ExportNode = "导出导出为*.mkr";
        /// <summary>
        /// 节点截图
        /// </summary>
        public static string Event_ScreenShotNode = "节点截图";
        /// <summary>
        /// 节点截图到本地
        /// </summary>
        public static string Event_ScreenShotToLocal = "节点截图到本地";
        /// <summary>
        /// 节点截图到剪切板
        /// </summary>
        public static string Event_ScreenShotToClipBoard = "节点截图到剪切板";
        /// <summary>
        /// 注册-成功状态
        /// </summary>
        public static string Event_Regist_Successed = "注册-成功状态";
        /// <summary>
        /// 登陆-成功状态
        /// </summary>
        public static string Event_SignIn_Successed = "登陆-成功状态";
        /// <summary>
        /// 注册-失败状态
        /// </summary>
        public static string Event_Regist_Defeat = "注册-失败状态";
        /// <summary>
        /// 登陆-失败状态
        /// </summary>
        public static string Event_SignIn_Defeat = "登陆-失败状态";
        /// <summary>
        /// 点击皮肤选择模板-按钮
        /// </summary>
        public static string Event_ChangeSkin = "点击皮肤选择模板-按钮";
        /// <summary>
        /// 修改字体-成功状态
        /// </summary>
        public static string Event_ChangeFont = "修改字体-成功状态";
        /// <summary>
        /// 帮助-按钮
        /// </summary>
        public static string Event_Help_Button = "帮助-按钮";

        /// <summary>
        /// 点击搜索-成功状态
        /// </summary>
        public static string Event_Search = "点击搜索-成功状态";

        /// <summary>
        /// 会话开始
        /// </summary>
        public static string Event_Session_Start = "会话开始";

        /// <summary>
        /// 捕获异常
        /// </summary>
        public static string Event_Exception_Captured = "捕获异常";

    }

}
