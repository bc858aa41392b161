/*
 * Supplies the common fields of signed requests. Every construction fills the merchant and app IDs
 * from LyHelper, the sign type, the version, a fresh nonce and a timestamp. sign stays null until
 * the caller computes and sets it.
 */
using RensaTro.UserAccount.BrileZo.ApiSign;
using System;

namespace RensaTro.UserAccount.BrileZo.Model
{
    public class BaseModel
    {
        public string mchId { get; set; }
        /// <summary>
        /// 应用id
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        /// 时间戳(单位为毫秒 数业务时间)
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 参数版本
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 参数签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 开放平台签名模式
        /// </summary>
        public string signType { get; set; }

        public BaseModel()
        {
            this.mchId = LyHelper.MchId;
            this.appId = LyHelper.AppId;
            this.signType = "RSA2";
            this.version = "1.0";
            // The "N" format gives 32 hex digits with no dashes, so each instance carries a new
            // nonce.
            this.nonce = Guid.NewGuid().ToString("N");
            this.timestamp = TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
        }
    }
}
