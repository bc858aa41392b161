namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Privilege state of an account (UserAccountBase.CurrentLPrivilegeStatus).
    /// </summary>
    public enum PrivilegeStatus {
    }
}
