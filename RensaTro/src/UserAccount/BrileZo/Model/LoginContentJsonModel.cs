namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// The login status JSON the account SDK hands back (status query and login callback).
    /// </summary>
    public class LoginContentJsonModel
    {
        public LoginInfoJsonModel LoginInfo { get; set; }
    }

    public class LoginInfoJsonModel
    {
        public string Token { get; set; }

        public bool LoginStatus { get; set; }
    }
}
