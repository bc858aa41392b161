using ELLEDEX.Infrastructure;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// Install package data: version code, package name and channel name. Nothing is validated.
    /// </summary>
    public class Head
    {
        /// <summary>
        /// 安装包的版本号
        /// </summary>
        public string versioncode { get; set; }
        /// <summary>
        /// 安装包的名字
        /// </summary>
        public string packagename { get; set; }
        /// <summary>
        /// 渠道名
        /// </summary>
        public string flavorName { get; set; }
    }
}
