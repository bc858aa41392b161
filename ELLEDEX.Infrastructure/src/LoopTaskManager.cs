/*
 * Runs an action repeatedly on its own background thread, keyed by a string id. AutoLoopTask
 * records each id in a static dictionary and starts a thread only for an id not yet marked true.
 * That thread waits the delay once, then calls the action and sleeps the interval, forever.
 * Nothing here sets an entry back to false, so each id starts at most one loop per process.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 轮询管理类，主要用于轮询任务
    /// </summary>
    public class LoopTaskManager
    {
        private LoopTaskManager()
        {
        }
        static object lockobj = new object();

        private static LoopTaskManager _instance = null;
        /// <summary>
        /// The outer null test skips the lock once the instance exists. The inner test stops two
        /// threads that both saw null from creating two instances.
        /// </summary>
        public static LoopTaskManager GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockobj)
                    {
                        if (_instance == null)
                        {
                            _instance = new LoopTaskManager();
                        }
                    }
                }
                return _instance;
            }
        }

        //自动循环任务
        static Dictionary<string, bool> loopTaskInfo = new Dictionary<string, bool>();
        /// <summary>
        /// delay and interval are milliseconds passed to Thread.Sleep. A second call with an id
        /// that is already running does nothing, even if the action differs.
        /// </summary>
        public void AutoLoopTask(Action action, int delay,int interval, string loopTaskId)
        {
            bool isAutoLoop = false;
            loopTaskInfo.TryGetValue(loopTaskId, out isAutoLoop);
            if (!isAutoLoop)
            {
                isAutoLoop = true;
                if (loopTaskInfo.ContainsKey(loopTaskId))
                {
                    loopTaskInfo[loopTaskId] = isAutoLoop;
                }
                else
                {
                    loopTaskInfo.Add(loopTaskId, isAutoLoop);
                }
                Thread thread = new Thread(new ThreadStart(() => {
                    this.CreateNewRunloopTask(action, delay,interval);
                })) { IsBackground = true };
                thread.Start();
            }
        }
        private void CreateNewRunloopTask(Action action,int delay,int interval)
        {
             while (true)
             {
                 var threadId = Thread.CurrentThread.ManagedThreadId;
                 // With delay 5000 and interval 1000, the action first runs after about 5 s, then
                 // every 1 s plus its own run time. Zeroing delay makes it apply only once.
                 if (delay >0)
                 {
                      Thread.Sleep(delay);
                     delay = 0;
                 }
                 if (action != null)
                 {
                     try
                     {
                         // Exceptions from the action are swallowed, so one failure does not end
                         // the loop.
                         action();
                     }
                     catch (Exception)
                     {
                     }
                 }
                 Thread.Sleep(interval);
             }
        }
    }


}
