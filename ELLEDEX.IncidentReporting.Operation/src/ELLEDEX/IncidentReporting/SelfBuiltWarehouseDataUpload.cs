/*
 * Each public method turns one user action into an analytics event: it sets a fixed event name,
 * builds a fresh list of key/value pairs from its arguments and passes both to
 * NetPowAnalysisManager.ReportCustomEvent. No state is kept between calls, so calls need no
 * particular order. Most keys come from nameof, so a key equals its parameter name and renaming a
 * parameter changes the label that is sent. Arguments are forwarded as given, with no check
 * against the Operation constant classes. A few methods first turn bools into 是/否 or 接受/发起,
 * replace blank text with 无, or return without reporting when the event name is empty.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting.Operation;
using NetPowAnalysisUnite;
using System;
using System.Collections.Generic;

namespace ELLEDEX.IncidentReporting
{
    /// <summary>
    /// 自建埋点上传
    /// </summary>
    public static class SelfBuiltWarehouseDataUpload
    {
        /// <summary>
        /// 文件操作
        /// </summary>
        /// <param name="ActionType">操作行为。取值：移动、复制、粘贴、新建、删除、重命名</param>
        /// <param name="FileType">文件类型。取值：思维导图、流程图、文件夹</param>
        /// <param name="LayoutType">布局类型。取值：横-双向、横-向右、竖向、鱼骨-左、鱼骨-右、流程图、树状</param>
        /// <param name="Source">来源。取值：工具栏、文件列表右键菜单、文件列表拖动</param>
        public static void FileOperationDataUpload(string ActionType, string FileType = FileOperation.FileType.Folder, string LayoutType = FileOperation.LayoutType.Nothing, string Source = "")
        {
            // The fixed event name groups every pair in the list below under one reported event.
            string mainEventName = "文件操作";
            // The defaults let a folder action be logged with only an action. For example,
            // FileOperationDataUpload(FileOperation.ActionType.Rename) sends ActionType=重命名,
            // FileType=文件夹, LayoutType=无 and Source="". An empty Source is still sent as a pair,
            // not left out. A LayoutType built with FileOperation.LayoutType.GetLayoutType falls
            // back to 横-双向 for any PageLayoutType it does not match.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(ActionType), ActionType),
                new KeyValuePair<string, object>(nameof(FileType), FileType),
                new KeyValuePair<string, object>(nameof(LayoutType), LayoutType),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            // Nothing here catches exceptions, so an exception thrown by the reporting call
            // reaches the caller of this method; the same holds for every method below.
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 节点操作
        /// </summary>
        /// <param name="ActionType">操作行为。取值：移动、复制、粘贴、删除、调整大小、新建</param>
        /// <param name="NodeType">节点类型。取值：普通节点、图片节点、标注节点、表格节点</param>
        /// <param name="Source">来源。取值：节点右键菜单、鼠标左键拖动、快捷键、工具栏</param>
        public static void NodeOperationDataUpload(string ActionType, string NodeType, string Source)
        {
            string mainEventName = "节点操作";
            // NodeOperation.ActionType also defines Cut (剪切), a seventh value beyond the six
            // listed in the parameter comment. It is forwarded like any other value.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(ActionType), ActionType),
                new KeyValuePair<string, object>(nameof(NodeType), NodeType),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 节点编辑
        /// </summary>
        /// <param name="EditState">编辑状态。取值：开始编辑、结束编辑</param>
        /// <param name="Source">来源。取值：双击节点、点击画布、空格键、回车键</param>
        public static void NodeEditDataUpload(string EditState, string Source)
        {
            string mainEventName = "节点编辑";
            // The keys are "EditState" and "Source". A start-of-editing event and an
            // end-of-editing event for the same node are two separate calls with no link between
            // them.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(EditState), EditState),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="ExportType">导出类型。取值：图片、PDF</param>

        public static void ExportDataUpload(string ExportType)
        {
            // The key is written out as "ExportType" rather than through nameof, so the label sent
            // stays "ExportType" whatever the parameter is named.
            // ExportOperation.ExportType also holds a third value, "mkr", beyond the two listed
            // above.
            string mainEventName = "导出";
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("ExportType", ExportType),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 附加项
        /// </summary>
        /// <param name="Type">类型。取值：联系、汇总、注释、标注、表格、公式、剪贴画、图标、链接</param>
        /// <param name="Action">行为。取值：添加、删除、复制、粘贴、开启、关闭</param>
        /// <param name="Source">来源。取值：工具栏、快捷键、右键菜单、删除所有文字、右侧表情列表、弹出表情菜单、弹出图标菜单</param>
        public static void AdditionalItemsDataUpload(string Type, string Action, string Source)
        {
            string mainEventName = "附加项";
            // Inside this method nameof(Type) and nameof(Action) refer to the parameters, not to
            // the nested AdditionalItems classes. Either way nameof gives the simple name, so the
            // keys are "Type", "Action" and "Source".
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(Type), Type),
                new KeyValuePair<string, object>(nameof(Action), Action),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 外观
        /// </summary>
        /// <param name="Type">类型。取值：布局、皮肤、画布背景色、间距、线条颜色、线条粗细、节点背景色、节点边框色、整体字体、局部字体、局部文字颜色、局部文字背景色</param>
        /// <param name="Source">来源。取值：右侧装扮列表</param>
        public static void AppearanceDataUpload(string Type, string Source)
        {
            string mainEventName = "外观";
            // Source has one listed value, AppearanceOperation.Source.DressUpListOnTheRight. Any
            // other string is still sent unchanged.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(Type), Type),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="Type">搜索类型。取值：文件搜索、节点搜索</param>
        public static void SearchDataUpload(string Type)
        {
            string mainEventName = "搜索";
            // The literal "Type" is the same text nameof(Type) would give. Searches therefore
            // share the key name used by the appearance and additional-item events.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("Type", Type),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }
        /// <summary>
        /// 帮助
        /// </summary>
        /// <param name="Option">选择类型。取值：快捷键指南、公式指南、入门指南、日志文件、数据文件、意见反馈、产品官网、用户协议、隐私政策</param>
        /// <param name="Source">来源</param>
        public static void HelpDataUpload(string Option, string Source)
        {
            string mainEventName = "帮助";
            // Option is meant to take a HelpOperation.Option value. Source is free text with no
            // fallback: an empty or null Source goes into the pair as is.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(Option), Option),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }
        /// <summary>
        /// 同步
        /// </summary>
        /// <param name="State">状态。取值：开始、成功、失败</param>
        /// <param name="ErrorInfo">错误原因</param>
        public static void SynchronizationDataUpload(string State, string ErrorInfo)
        {
            string mainEventName = "同步";
            // A successful sync can pass FileSynchronization.ErrorInfo.Nothing (无) so ErrorInfo is
            // never blank. A null ErrorInfo is not replaced and is placed in the pair unchanged.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(State), State),
                new KeyValuePair<string, object>(nameof(ErrorInfo), ErrorInfo),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }


        /// <summary>
        /// VIP访问
        /// </summary>
        /// <param name="IsVIP">是VIP。取值：是、否</param>
        /// <param name="Days">VIP时长/天</param>
        /// <param name="Counts">自动保存次数</param>
        /// <param name="Purchased">是否购买</param>
        public static void VIPAccessDataUpload(bool IsVIP, int Days, int Counts, bool Purchased, string Source)
        {
            // The two bools are sent as the strings 是/否, while Days and Counts stay boxed ints.
            // For example, (true, 30, 5, false, "x") sends IsVIP=是, Days=30, Counts=5,
            // Purchased=否, Source=x.
            string IsVIPstr = IsVIP ? "是" : "否";
            string Purchasedstr = Purchased ? "是" : "否";
            string mainEventName = "VIP访问";
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(IsVIP), IsVIPstr),
                new KeyValuePair<string, object>(nameof(Days), Days),
                new KeyValuePair<string, object>(nameof(Counts), Counts),
                new KeyValuePair<string, object>(nameof(Purchased), Purchasedstr),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }


        /// <summary>
        /// 登录注册
        /// </summary>
        /// <param name="ActionType">行为类型。取值：登录、注册获取验证码、注册</param>
        /// <param name="State">状态。取值：开始、成功、失败、错误</param>
        /// <param name="FailReason">失败原因</param>
        /// <param name="Source">来源</param>
        public static void LoginOrRegistrationDataUpload(string ActionType, string State, string FailReason, string Source)
        {
            string mainEventName = "登录注册";
            // All four values are forwarded unchanged. FailReason has no default, so a successful
            // login must still supply some value, even an empty one.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(ActionType), ActionType),
                new KeyValuePair<string, object>(nameof(State), State),
                new KeyValuePair<string, object>(nameof(FailReason), FailReason),
                new KeyValuePair<string, object>(nameof(Source), Source),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }
        /// <summary>
        /// Satisfy用户满意度调查
        /// </summary>
        /// <param name="func_name">轻度使用功能名称</param>
        /// <param name="satisfiable">满意度</param>
        /// <param name="message">功能满意反馈信息</param>
        public static void SatisfyDataUpload(string func_name, bool satisfiable, string message)
        {
            string mainEventName = "Satisfy";
            // Unlike the VIP event, satisfiable is sent as a boxed bool, not converted to 是/否. The
            // two events therefore report yes/no in different forms.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>(nameof(func_name), func_name),
                new KeyValuePair<string, object>(nameof(satisfiable), satisfiable),
                new KeyValuePair<string, object>(nameof(message), message),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 轻度用户意见反馈表单数据
        /// </summary>
        /// <param name="func_name">关闭原因</param>
        /// <param name="satisfiable">详细原因</param>
        public static void UserFeedbackCollectionForLightUseDataUpload(string func_name, string satisfiable = "无")
        {
            // The parameter default only covers an omitted argument. This check also turns an
            // explicit null, "" or whitespace such as "  " into 无. func_name gets no such
            // fallback.
            if (string.IsNullOrWhiteSpace(satisfiable))
                satisfiable = "无";

            string mainEventName = "轻度用户意见反馈";
            // These keys are fixed Chinese labels, not parameter names. The value of the parameter
            // named satisfiable is sent under 详细原因.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("关闭原因", func_name),
                new KeyValuePair<string, object>("详细原因", satisfiable),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }

        /// <summary>
        /// 用户邀请账号
        /// </summary>
        /// <param name="isAccept">是否为接受邀请</param>
        public static void UserInviteAccount(string eventName, bool isAccept)
        {
            // The event name comes from the caller here. When it is null or empty, nothing is
            // reported and the method returns quietly. A whitespace-only name passes this check
            // and is reported.
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            string mainEventName = eventName;
            // The only pair is the invite type: isAccept true sends 接受 and false sends 发起.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
             {
                 new KeyValuePair<string, object>("邀请类型", isAccept ? "接受" : "发起"),
             };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }


        /// <summary>
        /// 地图加载失败或未配置打印任务
        /// </summary>
        /// <param name="Name">触发位置</param>
        /// <param name="error">错误原因</param>
        public static void MapLoadingFailedDataUpload(string Name, string error = "无")
        {
            // All load failures are reported under the single event name "Error", told apart only
            // by 事件名称. As with the feedback method, the keys are Chinese literals.
            string mainEventName = "Error";
            // error falls back to 无 only when the argument is omitted. An explicit null or empty
            // string is sent unchanged, unlike the blank check in the feedback method.
            List<KeyValuePair<string, object>> keyValuePairs = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("事件名称", Name),
                new KeyValuePair<string, object>("错误原因", error),
            };
            NetPowAnalysisManager.ReportCustomEvent(mainEventName, keyValuePairs);
            return;
        }
    }
}
