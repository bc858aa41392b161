/*
 * A single synchronized settings instance with one user-scoped flag, false until set. Values are
 * read and written through the base indexer and persist only when Save is called.
 */
using System.Configuration;

namespace RensaTro.Properties
{
    /// <summary>
    /// 用户设置: 会员挽留弹窗是否已打开过
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsAlreadyOpenRetainWindow
        {
            get { return (bool)this["IsAlreadyOpenRetainWindow"]; }
            set { this["IsAlreadyOpenRetainWindow"] = value; }
        }
    }
}
