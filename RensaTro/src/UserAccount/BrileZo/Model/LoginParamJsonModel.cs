namespace RensaTro.UserAccount.BrileZo.Model
{
    /// <summary>
    /// This is serialized as the appInfo JSON for BRILEZO_LidInit. The keys come out as mchId, appid
    /// and key, spelled exactly as the property names.
    /// </summary>
    public class LoginParamJsonModel
    {
        public string mchId { get; set; }
        /// <summary>
        /// 平台注册的应用id
        /// </summary>
        public string appid { get; set; }

        /// <summary>
        /// 平台注册的密钥
        /// </summary>
        public string key { get; set; }

        public LoginParamJsonModel()
        {
            appid = LyHelper.AppId;
            mchId = LyHelper.MchId;
            key = LyHelper.Key;
        }
    }
}
