using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Downloader
{
    internal static class HWID
    {
        public static string Value()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .OrderBy(mac => mac, StringComparer.Ordinal);

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + ";" + string.Join(";", macs)));
                return new Guid(hash).ToString();
            }
        }
    }
}
