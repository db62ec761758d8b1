/*
 * Builds a machine fingerprint from hardware identifiers read through WMI,
 * System.Net.NetworkInformation and the registry. Each getter keeps its result in a private static
 * field and returns that field while it is non-empty, so a query that produced a value is not
 * repeated. Failures are reported as the string "unknow". CurrentMachineCode and Hash join the CPU
 * id, the first disk serial and the first IP-enabled adapter's MAC with dashes and hash that text
 * with SHA1_Hash. The disk list tries the disk-drive WMI class first and falls back to the
 * physical-media class when that yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro
{
    public class HardWareTool
    {
        /// <summary>
        /// Cache fields shared by every caller in the process. A null or empty value means "not
        /// read yet", and several failure paths store "unknow" so that later calls skip the query.
        /// </summary>
        private static string CPUId;
        private static string DiskId;
        private static string MacAddr;
        private static string DiskIds;
        private static string MacAddrs;
        private static string MachineCode;
        private static string BiosId;
        //计算机特征码
        public static string CurrentMachineCode
        {
            get
            {
                // Computed on the first read. If SHA1_Hash failed and returned an empty string,
                // the next read computes it again. Example: CPU id "unknow", first disk "A1" and
                // MAC "00:1A:2B:3C:4D:5E" give the input "unknow-A1-00:1A:2B:3C:4D:5E", which is
                // hashed to a 40-character uppercase hex string.
                if (string.IsNullOrEmpty(MachineCode))
                {
                    MachineCode = SHA1_Hash(string.Format("{0}-{1}-{2}", GetCPUId(), GetDiskId(), GetMacAddress()));
                }
                return MachineCode;
            }
        }

        /// <summary>
        /// 获取cpu序列号
        /// </summary>
        /// <returns></returns>
        public static string GetCPUId()
        {
            if (!string.IsNullOrEmpty(CPUId))
                return CPUId;

            try
            {
                var mc = new ManagementClass("Win32_Processor");
                var cpuInfos = mc.GetInstances();
                // Takes the ProcessorId of the first processor instance that exposes one; later
                // instances are ignored.
                foreach (ManagementObject mo in cpuInfos)
                {
                    PropertyData id = null;
                    try
                    {
                        id = mo.Properties["ProcessorId"];
                        if (id != null)
                        {
                            // A null Value throws here. The inner catch logs it and the loop moves
                            // on to the next instance.
                            CPUId = id.Value.ToString().Trim();
                            break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex, "", "1");
                        //读取属性失败并不影响最终结果，不跳出异常。
                    }
                }
                // When no instance gave an id, "unknow" is returned but not stored, so the next
                // call queries WMI again. Only a failure of the query itself stores "unknow".
                return string.IsNullOrEmpty(CPUId) ? "unknow" : CPUId.Trim();
            }
            catch
            {
                CPUId = "unknow";
                return "unknow";
            }
        }


        /// <summary>
        /// 获取BIOS编码
        /// </summary>
        /// <returns></returns>
        public static string GetBiosId()
        {

            if (!string.IsNullOrEmpty(BiosId))
                return BiosId;

            try
            {
                using (var cnMsg = new ManagementClass("Win32_computersystemproduct"))
                {
                    using (var mocl = cnMsg.GetInstances())
                    {
                        // Keeps the UUID of the first instance that has a non-empty one. If none
                        // has one, the field stays null or empty, that value is returned, and the
                        // next call queries again. An exception stores "unknow" permanently.
                        foreach (ManagementObject mo in mocl)
                        {
                            BiosId = mo.Properties["UUID"]?.Value?.ToString().Trim();
                            if (!string.IsNullOrEmpty(BiosId))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "", "1");
                BiosId = "unknow";
            }

            return BiosId;
        }

        /// <summary>
        /// 获取硬盘序列号 (磁盘驱动器，感觉获取的不全)
        /// </summary>
        /// <param name="type">
        /// 0：磁盘驱动器
        /// 1：物理磁盘（获取速度太慢，且有的电脑上会出现假死现象）
        /// 唯一标识二选一
        /// </param>
        /// <returns></returns>
        public static string GetDiskIds(int type)
        {
            StringBuilder s = new StringBuilder();
            try
            {
                ManagementClass cimobject = null;
                // type picks the WMI class: 0 for Win32_DiskDrive, 1 for Win32_PhysicalMedia. Any
                // other value returns "unknow" without a query.
                if (type == 0)
                {
                    cimobject = new ManagementClass("Win32_DiskDrive");
                }
                else if (type == 1)
                {
                    cimobject = new ManagementClass("Win32_PhysicalMedia");
                }
                if (cimobject == null)
                    return "unknow";

                // The options give the enumeration a three-second timeout and a block size of 10
                // objects.
                foreach (ManagementObject mo in cimobject.GetInstances(
                    new EnumerationOptions(null, new TimeSpan(0, 0, 3),
                    10, false, false, true, true, false, true, true)))
                {
                    PropertyData pd = null;
                    // Drives on a USB interface, and media whose MediaType text contains
                    // "External", are skipped so that removable disks do not enter the id.
                    pd = mo.Properties["InterfaceType"];
                    if (pd != null)
                    {
                        if (String.Equals(@"USB", pd.Value == null ? "" : pd.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    pd = mo.Properties["MediaType"];
                    if ((pd == null ? "" : pd.Value == null ? "" : pd.Value.ToString()).Contains("External"))
                        continue;
                    try
                    {
                        pd = mo.Properties["SerialNumber"];
                        if (pd != null)
                        {
                            var val = pd.Value;
                            if (val != null)
                            {
                                // Each serial is trimmed and followed by ';', and the trailing
                                // separator is removed after the loop. Serials "A1 " and "B2"
                                // therefore yield "A1;B2".
                                s.Append(val.ToString().Trim() + ";");
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex, "", "1");
                        //读取属性失败并不影响最终结果，不跳出异常。
                    }
                }
                cimobject = null;
                if (s.Length > 1)
                {
                    s.Remove(s.Length - 1, 1);
                }
            }
            catch (Exception ex)
            {
                // A failure of the whole query is logged, and any serials collected before it are
                // still returned.
                Log.Error("GetDiskIds()方法异常：" + ex.Message, "", "1");
            }

            if (!string.IsNullOrEmpty(s.ToString()))
            {
                return s.ToString();
            }
            return "unknow";
        }

        /// <summary>
        /// 获取硬盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetDiskIds()
        {
            if (!string.IsNullOrEmpty(DiskIds))
                return DiskIds;

            // The slower physical-media query runs only when the disk-drive query found nothing.
            // Whatever comes back, "unknow" included, is cached, so neither query is repeated
            // later in the process.
            DiskIds = GetDiskIds(0);
            if (string.IsNullOrEmpty(DiskIds) || "unknow".Equals(DiskIds))//获取速度太慢，仅在必要时获取物理硬盘序列号
            {
                DiskIds = GetDiskIds(1);
            }
            return DiskIds;
        }

        /// <summary>
        /// 获取网卡Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddresses()
        {

            if (!string.IsNullOrEmpty(MacAddrs))
                return MacAddrs;

            // Collects the MacAddress of every adapter configuration that has one, joined by ';'
            // in enumeration order, so two adapters give "mac1;mac2". The result, "unknow"
            // included, is always cached.
            StringBuilder s = new StringBuilder();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                var moc2 = mc.GetInstances();
                foreach (ManagementObject mo in moc2)
                {
                    PropertyData id = null;
                    try
                    {
                        id = mo.Properties["MacAddress"];
                        if (id != null)
                        {
                            var val = id.Value;
                            if (val != null)
                            {
                                s.Append(val.ToString().Trim() + ";");
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex, "", "1");
                        //读取属性失败并不影响最终结果，不跳出异常。
                    }
                }
                if (s.Length > 1)
                {
                    s.Remove(s.Length - 1, 1);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetMacAddress()方法异常：" + ex.Message, "", "1");
            }
            MacAddrs = string.IsNullOrEmpty(s.ToString()) ? "unknow" : s.ToString();
            return MacAddrs;
        }

        /// <summary>
        /// 获取硬盘序列号(只获取第一个）
        /// </summary>
        /// <returns></returns>       
        public static string GetDiskId()
        {
            // Returns the first entry of the cached disk list: "A1;B2" gives "A1", and "unknow"
            // passes through unchanged.
            var disks = GetDiskIds();
            if (!disks.Contains(';'))
                return disks;
            var xs = disks.Split(';');
            return xs[0];
        }

        public static string GetMacAddressByNetworkInformation()
        {
            //获取的本地的MAC地址
            string macAddress = "";
            //注册表中存放网卡还接信息的地方
            const string NetWorkAdaptersRegKeyPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\";
            try
            {
                //此方法在.NET Framework 4版以上支持
                NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface net in nets)
                {
                    //根据注册表中的已存在的项确定是否为可用网卡（有些方法不是特别好用，所以采用登录表的方式）
                    if (net.NetworkInterfaceType == NetworkInterfaceType.Ethernet && net.GetPhysicalAddress().ToString().Length != 0)
                    {
                        // The interface Id is used as the subkey name under the network class key.
                        // An adapter without a Connection subkey is passed over.
                        string connectionRegPath = NetWorkAdaptersRegKeyPath + net.Id + @"\Connection";
                        using (Microsoft.Win32.RegistryKey connRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(connectionRegPath, false))
                        if (connRegistryKey != null)
                        {
                            //获得网卡设备名称,为了确认是物理网卡
                            string pnpInstanceID = connRegistryKey.GetValue("PnpInstanceID", "").ToString();
                            int mediaSubType = Convert.ToInt32(connRegistryKey.GetValue("MediaSubType", 0));
                            // Only an adapter whose PnpInstanceID begins with "PCI" is accepted,
                            // and the first such adapter ends the search.
                            if (pnpInstanceID.Length > 3 && pnpInstanceID.Substring(0, 3) == "PCI")
                            {
                                macAddress = net.GetPhysicalAddress().ToString();
                                // Turns the 12-digit hex text into colon form by inserting ':' at
                                // positions 2, 5, 8, 11 and 14, so "001A2B3C4D5E" becomes
                                // "00:1A:2B:3C:4D:5E".
                                for (int i = 1; i < 6; i++)
                                {
                                    macAddress = macAddress.Insert(3 * i - 1, ":");
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                return GetMacAddress();
            }
            // Both an exception and the case where no adapter is accepted fall back to the
            // WMI-based GetMacAddress.
            return string.IsNullOrEmpty(macAddress) ? GetMacAddress() : macAddress;
        }

        /// <summary>
        /// 获取MAC地址(获取第一个有效的MAC地址)
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            if (!string.IsNullOrEmpty(MacAddr))
                return MacAddr;
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                // Takes the MAC of the first configuration with IPEnabled true. If none is found,
                // "unknow" is returned but not stored. An exception, such as a null MacAddress on
                // that adapter, stores "unknow" for the rest of the process.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        MacAddr = mo["MacAddress"].ToString().Trim();
                        break;
                    }
                }
                return string.IsNullOrEmpty(MacAddr) ? "unknow" : MacAddr.Trim();
            }
            catch
            {
                MacAddr = "unknow";
                return "unknow";
            }
        }

        /// <summary>
        /// 获取MAC地址
        /// </summary>
        /// <returns></returns>
        public static string GetAllMacAddress()
        {
            StringBuilder MacAddress = new StringBuilder();
            {
                // Lists every interface whatever its type, as bare hex with no separators, each
                // followed by ';', with no trimming or caching. An interface with an empty address
                // adds just ';', so one addressed and one unaddressed interface give
                // "001A2B3C4D5E;;".
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in interfaces)
                {
                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    MacAddress.Append(address.ToString() + ";");
                }
            }
            return MacAddress.ToString();
        }
        /// <summary>
        /// Instance property that rebuilds the same input as CurrentMachineCode on every read and
        /// does not cache the digest. The underlying getters are cached, so both normally give the
        /// same value.
        /// </summary>
        public string Hash
        {
            get
            {
                return SHA1_Hash(string.Format("{0}-{1}-{2}", GetCPUId(), GetDiskId(), GetMacAddress()));
            }
        }

        /// <summary>
        /// SHA1 加密，返回大写字符串
        /// </summary>
        /// <param name="str_sha1_in">需要加密字符串</param>
        /// <returns>返回40位大写字符串</returns>
        private static string SHA1_Hash(string str_sha1_in)
        {
            try
            {
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                byte[] bytes_sha1_in = UTF8Encoding.Default.GetBytes(str_sha1_in);
                byte[] bytes_sha1_out = sha1.ComputeHash(bytes_sha1_in);
                // BitConverter.ToString yields uppercase byte pairs joined by '-', such as
                // "A9-3F-…". Removing the dashes leaves 40 hex characters for the 20-byte SHA-1
                // digest.
                string str_sha1_out = BitConverter.ToString(bytes_sha1_out);
                str_sha1_out = str_sha1_out.Replace("-", "");
                return str_sha1_out;
            }
            catch (Exception ex)
            {
                // Any exception is logged and yields an empty string, which CurrentMachineCode
                // treats as not yet computed.
                Log.Error(ex.ToString(), "", "1");
                return "";
            }

        }


    }
}
