/*
 * Declares Prism events for app-wide notices: login and account switches, formula mode and its
 * suggestion window, icon picks, map renames, node image updates, cropping, file-list refreshes
 * and export progress. None of them adds members. The generic argument alone fixes the payload
 * that Publish sends and subscribers receive, and Prism's event aggregator keeps the
 * subscriptions.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.Business.Model.Events
{
    /// <summary>
    /// 登录状态变化（是否已登录）
    /// </summary>
    public class LoginNotify : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// 切换了账户（是否需要检查账户）
    /// </summary>
    public class AccountSwitchedNotify : CompositePresentationEvent<bool>
    {
    }

    public class AutoSyncNotify : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// 公式模式开关
    /// </summary>
    public class FormulaModeChangeEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// 公式联想窗口的显示状态
    /// </summary>
    public class SendAssoStateEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// 选中一条公式联想，插入当前编辑的节点
    /// </summary>
    public class AssociateEvent : CompositePresentationEvent<Associate>
    {
    }

    /// <summary>
    /// 选择了图标（种类，图标名）
    /// </summary>
    public class IconVisualSelectedEvent : CompositePresentationEvent<KeyValuePair<IconVisualKindEnum, string>>
    {
    }

    /// <summary>
    /// The payload is the MapModel whose name changed, so subscribers read the new Name from it.
    /// </summary>
    public class MapNameChangedEvent : CompositePresentationEvent<MapModel>
    {
    }

    /// <summary>
    /// 节点图片地址已更新，需重绘这些节点
    /// </summary>
    public class NodeImageURIUpdated : CompositePresentationEvent<List<NodeModel>>
    {
    }

    public class FinishCroppingEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// All four refresh events carry a bool; the event type that is published decides which list
    /// reloads, not the payload.
    /// </summary>
    public class RefreshLocalRecycleList : CompositePresentationEvent<bool>
    {
    }

    public class RefreshLocalAndRecycleList : CompositePresentationEvent<bool>
    {
    }

    public class RefreshCloudFileList : CompositePresentationEvent<bool>
    {
    }

    public class RefreshCloudRecycleList : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Export progress is split into three event types (in progress, success and error), each with
    /// a bool payload.
    /// </summary>
    public class ExportingFileEvent : CompositePresentationEvent<bool>
    {
    }

    public class ExportFileSuccessEvent : CompositePresentationEvent<bool>
    {
    }

    public class ExportFileErrorEvent : CompositePresentationEvent<bool>
    {
    }
}
