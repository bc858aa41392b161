/*
 * Static helpers that read machine facts for tracking through WMI, network interfaces and a web
 * request. GetCPU and GetPhisicalMemory feed TrackBaseModel's device info. The MAC and IP readers
 * return an empty string when anything fails. The memory reader instead returns a fixed failure
 * text and logs enumeration errors. The two enums supply WMI class and property names through
 * their ToString text.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Management;
using System.Net;
using System.Text;

namespace ELLEDEX.Tracker
{
    public class TrackerHelper
    {
        /// <summary>
        /// 获取MacAddress
        /// </summary>
        /// <returns>MAC地址</returns>
        public static string GetMacByNetworkInterface()
        {
            string key = string.Empty;
            // Any exception ends the lookup, and the key found so far, possibly empty, is
            // returned.
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] networks = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (System.Net.NetworkInformation.NetworkInterface network in networks)
                {
                    // Only the first interface whose status is Up is read, and the loop stops
                    // there even if its address is empty, as with a loopback adapter. An empty key
                    // then falls back to the product UUID.
                    if (network.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        // Bytes 00 1A 2B 3C 4D 5E become "00-1A-2B-3C-4D-5E" and then
                        // "00:1A:2B:3C:4D:5E".
                        key = System.BitConverter.ToString(network.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":");
                        break;
                    }
                }
                if (string.IsNullOrEmpty(key))
                {
                    using (ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                    {
                        foreach (ManagementBaseObject mo in mos.Get())
                        {
                            using (mo)
                            {
                                key = mo["UUID"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return key;
        }

        /// <summary>
        /// 获取CPU信息
        /// </summary>
        /// <returns></returns>
        public static string GetCPU()
        {
            // Returns the ProcessorId of the first Win32_Processor instance, or null when there is
            // none. No exception is caught here.
            string strCpu = null;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                strCpu = mo.Properties["ProcessorId"].Value.ToString();
                break;
            }
            return strCpu;
        }

        //获取IP地址
        public static string GetIP()
        {
            string result = "";
            try
            {
                Stream objStream = WebRequest.Create("http://www.ip138.com/ips138.asp").GetResponse().GetResponseStream();
                StreamReader objReader = new StreamReader(objStream, Encoding.Default);
                string s = objReader.ReadToEnd();
                // The 9 added is the length of the marker text, so i points just past its opening
                // bracket. The address is the text up to the next closing bracket.
                int i = s.IndexOf("您的IP地址是：[") + 9;
                int j = s.IndexOf("]", i);
                result = s.Substring(i, j - i);
                objReader.Close();
                objStream.Close();
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Names in this enum and in WindowsAPIKeys are used verbatim as WMI class and property
        /// names, so renaming a member changes the query.
        /// </summary>
        public enum WindowsAPIType
        {
            Win32_PhysicalMemory,
            Win32_Processor,
            win32_DiskDrive,
            Win32_ComputerSystemProduct,
            Win32_DesktopMonitor,
            Win32_VideoController,
            Win32_OperatingSystem
        };

        public enum WindowsAPIKeys
        {
            Name,
            VideoProcessor,
            AdapterRAM,
            ScreenWidth,
            ScreenHeight,
            Version,
            Size,
            Capacity,
            NumberOfCores
        };

        // 获取内存大小
        public static string GetPhisicalMemory()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher();
            searcher.Query = new SelectQuery(WindowsAPIType.Win32_PhysicalMemory.ToString(), "", new string[] { WindowsAPIKeys.Capacity.ToString() });
            ManagementObjectCollection.ManagementObjectEnumerator em = searcher.Get().GetEnumerator();

            long capacity = 0;

            try
            {
                // Capacity is summed over every memory module, skipping null values. For example,
                // two modules of 8589934592 bytes each give "17179869184".
                while (em.MoveNext())
                {
                    ManagementBaseObject baseObject = em.Current;
                    if (baseObject.Properties[WindowsAPIKeys.Capacity.ToString()].Value != null)
                    {
                        try
                        {
                            capacity += long.Parse(baseObject.Properties[WindowsAPIKeys.Capacity.ToString()].Value.ToString());
                        }
                        catch
                        {
                            // One value that fails to parse abandons the whole sum and returns the
                            // failure text instead of a partial total.
                            return "查询失败";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                return "查询失败";
            }
            return capacity.ToString();
        }
    }
}
