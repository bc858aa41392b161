/*
 * Holds one Prism EventAggregator for the whole process, reached through GetInstance, so modules
 * publish and subscribe on the same instance; SetFocusEvent is an event with a bool payload.
 */
using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 全局唯一的事件聚合器，各模块经它发布和订阅事件
    /// </summary>
    public class EventAggregatorRepository
    {
        private static readonly EventAggregatorRepository instance = new EventAggregatorRepository();

        public readonly EventAggregator eventAggregator = new EventAggregator();

        public static EventAggregatorRepository GetInstance()
        {
            return instance;
        }
    }

    /// <summary>
    /// 请求把键盘焦点还给导图编辑区
    /// </summary>
    public class SetFocusEvent : CompositePresentationEvent<bool>
    {
    }
}
