namespace ELLEDEX.Infrastructure.Log {

    using ELLEDEX.Constant.Enums;

    using System;

    /// <summary>
    /// 日志记录静态方法
    /// </summary>
    public class Logger {

        /// <summary>
        /// Not used by any event in this class.
        /// </summary>
        public delegate void TrackMessageEventHandler(string logCategory, string messages);

        public delegate void TrackDetailEventHandler(MessageType logCategory, string message, string details);

        /// <summary>
        /// Raised only for Error and Exception messages, after they have been written to the log. A
        /// subscriber that throws propagates the exception to the caller of Log.
        /// </summary>
        public static event TrackDetailEventHandler TrackDetailEvent;

        #region 原始

        /// <summary>
        /// 日志记录-Fatal
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogFatal(string message, Exception exception = null) {
            // Routes through Log, whose Fatal case appends the exception's text to the message.
            Log(message, MessageType.Fatal, exception);
        }

        /// <summary>
        /// 日志记录-Exception
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogException(string message, Exception exception) {
            // No default for the exception, unlike the other helpers; null is allowed and yields
            // empty details.
            Log(message, MessageType.Exception, exception);
        }

        /// <summary>
        /// 日志记录-Error
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogError(string message, Exception exception = null) {
            Log(message, MessageType.Error, exception);
        }

        /// <summary>
        /// 日志记录-Warn
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogWarn(string message, Exception exception = null) {
            Log(message, MessageType.Warn, exception);
        }

        /// <summary>
        /// 日志记录-Debug
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogDebug(string message, Exception exception = null) {
            // Debug records only the message; the exception is ignored.
            Log(message, MessageType.Debug, exception);
        }

        /// <summary>
        /// 日志记录-Info
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void LogInfo(string message, Exception exception = null) {
            // Info records only the message; the exception is ignored.
            Log(message, MessageType.Info, exception);
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="messageType">信息类型</param>
        /// <param name="exception">异常</param>
        public static void Log(string message, MessageType messageType, Exception exception = null) {
            // A MessageType with no case here writes nothing and raises no event.
            switch (messageType) {
                case MessageType.Info:
                    LogUtil.Info(message);
                    break;

                // Configuration and Trace have no level of their own and are logged at Info.
                case MessageType.Configuration:
                    LogUtil.Info(message);
                    break;

                case MessageType.Trace:
                    LogUtil.Info(message);
                    break;

                case MessageType.Debug:
                    LogUtil.Debug(message);
                    break;

                case MessageType.Warn:
                    LogUtil.Warn(message, exception);
                    break;

                case MessageType.Error:
                // Both are written at log4net's Error level through RecordException, so a null
                // exception still logs the message.
                case MessageType.Exception:
                    LogUtil.RecordException(message, exception);
                    // Details default to empty rather than null, so subscribers always get a
                    // string.
                    string details = "";
                    // ToString gives the type, message, stack trace and inner exceptions, which is
                    // more than the message alone.
                    if (exception != null)
                        details = exception.ToString();
                    TrackDetailEvent?.Invoke(messageType, message, details);
                    break;

                case MessageType.Fatal:
                    // The exception's full text, stack trace included, is appended to the message.
                    LogUtil.Fatal(exception == null ? message : message + Environment.NewLine + exception.ToString());
                    break;
            }
        }

        #endregion 原始


    }
}
