/*
 * Keeps a shared key/value store and a list of observers, and passes each change to every observer
 * except the one that made it. Observers join with Attach and leave with Detach. Notify writes the
 * value into Data before calling them, so an observer reading Data during its callback already
 * sees the new value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.MapLibrary.Line
{
    /// <summary>
    /// 数据同步
    /// </summary>
    public class Subject
    {
        protected List<Observer> ListObserver = new List<Observer>();

        public Dictionary<String, Object> Data { get; set; } = new Dictionary<String, Object>();

        /// <summary>
        /// A non-null dictionary is used as it is, not copied, so the caller and this subject share
        /// it; null keeps the new empty one.
        /// </summary>
        public Subject(Dictionary<string, object> data = null)
        {
            if (data != null)
            {
                this.Data = data;
            }
        }
        /// <summary>
        /// add a observer
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public bool Attach(Observer observer)
        {
            if (ListObserver.Contains(observer))
            {
                return false;
            }
            ListObserver.Add(observer);
            return true;
        }
        /// <summary>
        /// remove a observer
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public bool Detach(Observer observer)
        {
            if (!ListObserver.Contains(observer))
            {
                return false;
            }
            ListObserver.Remove(observer);
            return true;
        }

        /// <summary>
        /// notify method:changes
        /// </summary>
        /// <param name="from"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Notify(object from, String key, Object value)
        {
            this.Data[key] = value;
            foreach (Observer observer in ListObserver)
            {
                // The sender is skipped by reference, so it is not told of its own change.
                if (observer != from)
                {
                    observer.OnPropertyChanged(key, value);
                }

            }
        }
    }
}
