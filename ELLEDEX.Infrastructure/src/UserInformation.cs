namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// Property bag for account, credentials, token and status. Nothing is validated; IsOnline and
    /// IsReset read false until set.
    /// </summary>
    public class UserInformation
    {
        /// <summary>
        /// 账户名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string PhoneNum { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword { get; set; }

        /// <summary>
        /// 用户Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 是否本次需要重置密码
        /// </summary>
        public bool IsReset { get; set; }
    }
}
