/*
 * Keeps window bounds and state as user-scoped settings. ApplicationSettingsBase reads and writes
 * each one through its indexer by property name, and the values are written to disk only when Save
 * is called.
 */
using System.Configuration;
using System.Windows;

namespace RensaTro
{
    /// <summary>
    /// The main window's size, place and state, kept between runs in the user's settings file.
    /// </summary>
    public class UserPreferences : ApplicationSettingsBase
    {
        /// <summary>
        /// Before any save, all four bounds read as 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowLeft { get => (double)this[nameof(WindowLeft)]; set => this[nameof(WindowLeft)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowTop { get => (double)this[nameof(WindowTop)]; set => this[nameof(WindowTop)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowWidth { get => (double)this[nameof(WindowWidth)]; set => this[nameof(WindowWidth)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowHeight { get => (double)this[nameof(WindowHeight)]; set => this[nameof(WindowHeight)] = value; }

        /// <summary>
        /// The text "Normal" is converted to WindowState.Normal when the setting is first read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState WindowState { get => (WindowState)this[nameof(WindowState)]; set => this[nameof(WindowState)] = value; }
    }
}
