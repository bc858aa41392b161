// Stand-in for the PList library's element types (IPListElement, PListDict, PListArray, PListString,
// PListInteger, PListReal, PListBool, PListDate, PListData).
using System;
using System.Collections.Generic;

namespace PList
{
    public interface IPListElement
    {
    }

    public class PListDict : Dictionary<string, IPListElement>, IPListElement
    {
    }

    public class PListArray : List<IPListElement>, IPListElement
    {
    }

    public class PListString : Internal.PListElement<string>
    {
        public PListString(string value) : base(value) { }
    }

    public class PListInteger : Internal.PListElement<long>
    {
        public PListInteger(long value) : base(value) { }
    }

    public class PListReal : Internal.PListElement<double>
    {
        public PListReal(double value) : base(value) { }
    }

    public class PListBool : Internal.PListElement<bool>
    {
        public PListBool(bool value) : base(value) { }
    }

    public class PListDate : Internal.PListElement<DateTime>
    {
        public PListDate(DateTime value) : base(value) { }
    }

    public class PListData : Internal.PListElement<byte[]>
    {
        public PListData(byte[] value) : base(value) { }
    }
}

namespace PList.Internal
{
    /// <summary>
    /// A plain value; it converts to its value type, so "(string)(PListString)x" reads the text.
    /// </summary>
    public abstract class PListElement<T> : IPListElement
    {
        protected PListElement(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static implicit operator T(PListElement<T> element)
        {
            return element.Value;
        }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }
}
