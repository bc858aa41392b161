namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Category of a log message, as Logger.Log writes it.
    /// </summary>
    public enum MessageType {
        Info,
        Configuration,
        Trace,
        Debug,
        Warn,
        Error,
        Exception,
        Fatal
    }
}
