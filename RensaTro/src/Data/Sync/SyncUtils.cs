/*
 * Small static helpers for sync: a cached device code read from a network adapter's physical
 * address, a modified-since-upload check, a local timestamp string and an info log wrapper.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace RensaTro.Data.Sync
{
    public class SyncUtils
    {
        /// <summary>
        /// Cache for GetCurrentDeviceCode. An empty result or a failed lookup leaves it empty, so
        /// the next call tries again.
        /// </summary>
        static string deviceCode = String.Empty;

        /// <summary>
        /// 获取设备号，这样意义上优先获取网卡的物理地址，实际上ip或mac地址不可能相同的设备好像
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentDeviceCode()
        {
            try
            {
                if (String.IsNullOrEmpty(deviceCode))
                {
                    // Takes the first adapter in the order GetAllNetworkInterfaces returns. With
                    // no adapters, FirstOrDefault yields null, and the resulting exception is
                    // logged while an empty string is returned.
                    deviceCode = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault().GetPhysicalAddress().ToString();
                }
                return deviceCode;
            }
            catch (Exception ex)
            {
                Logger.LogException("获取当前设备号时出错!", ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// 文件是否有修改
        /// </summary>
        /// <param name="mapModel"></param>
        /// <returns></returns>
        public static bool IsFileModifyed(ELLEDEX.Business.Model.Map.MapModel mapModel)
        {
            // Compares the two values as strings. A null or empty ModifyTime counts as unmodified,
            // while any set value that differs from UploadTime counts as modified.
            if (!string.IsNullOrEmpty(mapModel.ModifyTime) && !mapModel.ModifyTime.Equals(mapModel.UploadTime))
            {
                return true;
            }
            return false;
        }

        public static string GetCurrentTimeStamp()
        {
            // Uses local time, not UTC, formatted to the second on a 24-hour clock.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Track Log.
        /// </summary>
        /// <param name="info"></param>
        public static void TrackLogInfo(string info)
        {
            ELLEDEX.Infrastructure.Log.Logger.LogInfo(info);
        }
    }
}
