using log4net;
using log4net.Config;

using System;
using System.IO;

namespace ELLEDEX.Infrastructure.Log {

    /// <summary>
    /// 日志工具类
    /// </summary>
    public class LogUtil {
        /// <summary>
        /// Runs once before first use of LogUtil. log4net is configured from the application's
        /// config file and watched, so edits to its logging section take effect without a restart.
        /// </summary>
        static LogUtil() {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            // Must follow configuration so the logger picks up the configured appenders and
            // levels.
            log = log4net.LogManager.GetLogger(typeof(LogUtil));
        }
        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="exception">异常</param>
        public static void RecordException(string message, Exception exception) {
            log.Error(message, exception);
        }

        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="exception">异常</param>
        public static void RecordException(Type type, Exception exception) {
            // The type's full name stands in as the message, so the entry shows which class raised
            // the exception.
            log.Error(type.FullName, exception);
        }
        /// <summary>
        /// 调试状态信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Debug(string message) {
            log.Debug(message);
        }

        /// <summary>
        /// 记录状态信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Info(string message) {
            log.Info(message);
        }

        /// <summary>
        /// 记录一般错误信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Warn(string message) {
            log.Warn(message);
        }
        /// <summary>
        /// 记录一般错误信息
        /// </summary>
        /// <param name="message">信息</param>     
        /// <param name="exception">异常</param>
        public static void Warn(string message, Exception exception) {
            // A null exception goes to the message-only overload, so no empty exception section is
            // written.
            if (exception != null) {
                log.Warn(message, exception);
            }
            else {
                log.Warn(message);
            }
        }
        /// <summary>
        /// 记录错误信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Error(string message) {
            log.Error(message);
        }
        /// <summary>
        /// 记录错误信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void Error(string message, Exception exception) {
            if (exception != null) {
                log.Error(message, exception);
            }
            else {
                log.Error(message);
            }
        }
        /// <summary>
        /// 记录致命错误信息
        /// </summary>
        /// <param name="message">信息</param>
        public static void Fatal(string message) {
            // Null or empty messages are dropped without a log entry, unlike every other level
            // here.
            if (string.IsNullOrEmpty(message)) {
                return;
            }
            else
                log.Fatal(message);
        }
        /// <summary>
        /// 记录致命错误信息
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="exception">异常</param>
        public static void Fatal(string message, Exception exception) {
            if (exception != null) {
                log.Fatal(message, exception);
            }
            else {
                log.Fatal(message);
            }
        }

        /// <summary>
        /// Assigned only in the static constructor; every method relies on it being set there.
        /// </summary>
        private static log4net.ILog log;
    }
}
