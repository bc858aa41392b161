/*
 * Holds one message to be tracked: its text, a MessageType, an optional exception, and whether it
 * counts toward the exception rate, which is true unless the four-argument constructor is given
 * false.
 */
using ELLEDEX.Constant.Enums;
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace ELLEDEX.Tracker.Model
{
    public class TrackedMessage
    {
        //默认影响异常率
        public bool InfluenceExceptionRate { get; set; } = true;
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public Exception Exception { get; set; }
        public TrackedMessage()
        {

        }
        public TrackedMessage(string message, MessageType messageType, Exception exception)
        {
            Message = message;
            MessageType = messageType;
            Exception = exception;
            InfluenceExceptionRate = true;
        }
        /// <summary>
        /// A call with three arguments binds to the three-parameter constructor, since C# prefers
        /// the overload that needs no default, so this one runs only when a fourth argument is
        /// written.
        /// </summary>
        public TrackedMessage(string message, MessageType messageType, Exception exception, bool influenceExcRate = true)
        {
            Message = message;
            MessageType = messageType;
            Exception = exception;
            InfluenceExceptionRate = influenceExcRate;
        }
    }
}
