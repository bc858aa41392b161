using System;

namespace ELLEDEX.Infrastructure.Tracker.Dump
{
    /// <summary>
    /// 给类和字段标注在跟踪转储中的名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public class TraceableAttribute : Attribute
    {
        /// <summary>
        /// The name has no setter, so it is fixed by the constructor argument.
        /// </summary>
        public string Name { get; }

        public TraceableAttribute(string name)
        {
            Name = name;
        }
    }
}
