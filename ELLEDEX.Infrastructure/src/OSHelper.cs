using System;
using System.Windows;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// The system's name and the primary screen's size, as the usage reports describe the device.
    /// </summary>
    public static class OSHelper
    {
        public static string GetOSName()
        {
            return Environment.OSVersion.VersionString;
        }

        public static double GetScreenWidth()
        {
            return SystemParameters.PrimaryScreenWidth;
        }

        public static double GetScreenHeight()
        {
            return SystemParameters.PrimaryScreenHeight;
        }
    }
}
