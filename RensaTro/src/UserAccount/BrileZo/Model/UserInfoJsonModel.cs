/*
 * JSON shapes for user data. One is a wrapper with a success flag, status, message, time and
 * profile. The other is the profile itself, whose fields become the current user.
 */
namespace RensaTro.UserAccount.BrileZo.Model
{
    internal class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public UserInfoJsonModel data { get; set; }
        public long time { get; set; }
    }
    public class UserInfoJsonModel
    {
        public string name { get; set; }
        public string state { get; set; }
        public string userId { get; set; }
        public string email { get; set; }
        public string token { get; set; }
        public string timeExpire { get; set; }
        public string timeStart { get; set; }
        public bool isVip { get; set; }
    }
}
