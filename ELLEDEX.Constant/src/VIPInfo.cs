/*
 * Carries VIP status and expiry time, which User.UpdateVIPInfo checks and may change.
 */
namespace ELLEDEX.Constant
{
    public class VIPInfo
    {
        public bool isVIP { get; set; }

        public string vipExpireTime { get; set; }

        public string vipUserID { get; set; }
    }
}
