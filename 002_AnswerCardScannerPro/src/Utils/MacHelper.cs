/*
 * Collects the physical address text of every network adapter on a thread-pool task, so the caller
 * can await it without blocking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace AnswerCardScannerPro.Utils
{
    public static class MacHelper
    {
        /// <summary>
        /// 获取本机MAC地址：the adapters' addresses, loopback and empty ones left out unless asked for.
        /// </summary>
        public static Task<List<string>> GetMacsAsync(bool includeLoopback)
        {
            return Task.Run(() => NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => includeLoopback || n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(mac => includeLoopback || (mac.Length > 0 && mac.Trim('0').Length > 0))
                .ToList());
        }
    }
}
