/*
 * Carries a tracked message with its MessageType and an optional Exception. The
 * InfluenceExceptionRate flag defaults to true on every constructor path.
 */
using ELLEDEX.Constant.Enums;
using System;

namespace ELLEDEX.Tracker.Model
{
    public class GoogleTrackedMessage
    {
        public GoogleTrackedMessage()
        {

        }

        public GoogleTrackedMessage(string message,MessageType messageType,Exception exception)
        {
            this.Message = message;
            this.MessageType = messageType;
            this.Exception = exception;
            this.InfluenceExceptionRate = true;
        }

        /// <summary>
        /// A call with three arguments binds to the constructor above, because C# prefers an
        /// overload that needs no default value. Both constructors then leave the flag true.
        /// </summary>
        public GoogleTrackedMessage(string message, MessageType messageType, Exception exception, bool influenceExcRate = true)
        {
            this.Message = message;
            this.MessageType = messageType;
            this.Exception = exception;
            this.InfluenceExceptionRate = influenceExcRate;
        }

        public string Message
        {
            set;
            get;
        }

        public MessageType MessageType
        {
            set;
            get;
        }

        public Exception Exception
        {
            set;
            get;
        }

        public bool InfluenceExceptionRate { set; get; } = true;


    }
}
