namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Sign-in state of an account (UserAccountBase.CurrentLoginStatus).
    /// </summary>
    public enum LoginStatus {
    }
}
