/*
 * A List<T> that calls delegates supplied by the caller when items are added or removed;
 * changeAction runs after the add or remove delegate for each item. Add, Remove, AddRanage,
 * RemoveRange and Clear hide the List<T> methods with new. The delegates therefore fire only for
 * calls made through an ObservableList<T> reference; calls through List<T> or IList<T> change the
 * list silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Infrastructure
{
    public class ObservableList<T> : List<T>
    {

        /// <summary>
        /// 列表增加一个元素执行的动作
        /// </summary>
        public Action<T> addAction;

        /// <summary>
        /// 列表移除一个元素执行的动作
        /// </summary>
        public Action<T> removeAction;

        /// <summary>
        /// 列表发生变化执行的动作
        /// </summary>
        public Action<T> changeAction;

        /// <summary>
        /// 清空列表执行的动作
        /// </summary>
        private Action clearAction;

        /// <summary>
        /// 列表增加一个元素
        /// </summary>
        /// <param name="item"></param>
        public new void Add(T item)
        {
            // The item is stored first, so the delegates already see it in the list.
            base.Add(item);
            if (addAction != null)
                addAction(item);
            if (changeAction != null)
                changeAction(item);
        }

        /// <summary>
        /// 列表移除一个元素
        /// </summary>
        /// <param name="item"></param>
        public new void Remove(T item)
        {
            // The delegates run whether or not the item was found, because the result of
            // base.Remove is not checked.
            base.Remove(item);
            if (removeAction != null)
                removeAction(item);
            if (changeAction != null)
                changeAction(item);
        }

        /// <summary>
        /// 列表尾部增加几个元素
        /// </summary>
        /// <param name="collection"></param>
        public new void AddRanage(IEnumerable<T> collection)
        {
            base.AddRange(collection);
            // Delegates run only after every element has been appended. The collection is
            // enumerated again by Count and by each ElementAt, so a lazy sequence is evaluated
            // several times.
            for (int i = 0; i < collection.Count(); i++)
            {
                if (addAction != null)
                    addAction(collection.ElementAt(i));
                if (changeAction != null)
                    changeAction(collection.ElementAt(i));
            }
        }

        /// <summary>
        /// 移除从指定索引开始到指定数量的元素
        /// </summary>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public new void RemoveRange(int index, int count)
        {
            // Delegates run before removal, while the elements are still in place: on a five-item
            // list, index 3 with count 2 reports items 3 and 4. An out-of-range request skips the
            // delegates, and base.RemoveRange then throws.
            if (index < this.Count && index + count <= this.Count)
                for (int i = index; i < index + count; i++)
                {
                    if (removeAction != null)
                        removeAction(this[i]);
                    if (changeAction != null)
                        changeAction(this[i]);
                }
            base.RemoveRange(index, count);
        }

        /// <summary>
        /// 清空元素
        /// </summary>
        public new void Clear()
        {
            // Only the parameterless clearAction can run here. removeAction and changeAction are
            // not called for the cleared items.
            base.Clear();
            if (clearAction != null)
                clearAction();
        }
    }
}
