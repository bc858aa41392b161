/*
 * Holds one shared, lazily created coupon list: GetInstance builds the single manager on first
 * call, starting CouponInfos empty for callers to fill or replace.
 */
using ELLEDEX.Infrastructure.Other;
using System.Collections.Generic;

namespace ELLEDEX.Infrastructure.Manager
{
    public class CouponManager
    {
        private static CouponManager Instance;

        public List<CouponInfo> CouponInfos { get; set; }

        public static CouponManager GetInstance()
        {
            if (Instance == null)
            {
                Instance = new CouponManager();
            }
            return Instance;
        }

        private CouponManager()
        {
            CouponInfos = new List<CouponInfo>();
        }
    }
}
