namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// How the current account signs in.
    /// </summary>
    public enum LoginType {
        LenovoID,
        MailBox
    }
}
