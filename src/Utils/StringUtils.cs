/*
 * Static helpers for reading a server address typed by the user and for querying the local
 * network. IsHostAddr classifies the input, first through IsIPv4 and then through a
 * scheme-specific regex for host names. Both report the port through a ref parameter that keeps
 * the caller's default when none is found. GetGateway and GetSubnet query WMI for IP-enabled
 * adapters, and GetGateway uses IsPingIP to pick a gateway that answers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Management;
namespace APIMid.Utils
{
    class StringUtils
    {
        public static int IsHostAddr(String input, ref int port, out string addr)
        {
            bool invalidIp = false;
            if (IsIPv4(input, ref port, ref invalidIp, out addr))
            {
                if (input.Contains("http://"))
                {
                    return 2;
                }
                else if (input.Contains("https://"))
                {
                    return 3;
                }
                else
                {
                    return 1;
                }                
            }
            if (invalidIp)
            {
                return -1;
            }
            if (input.Contains("http://"))
            {
                addr = "";
                // The pattern makes the scheme optional, but the check above requires it. Any path
                // after the host or port is ignored.
                Match match1 = Regex.Match(input, @"^(http://)?(?<addr>[^:/]+):?(?<port>\d+)?/?(.*)$");
                if (match1.Success)
                {
                    addr = match1.Groups["addr"].Value;
                    String strPort = match1.Result("${port}");
                    if (!string.IsNullOrEmpty(strPort))
                    {
                        port = Convert.ToInt32(strPort);
                    }
                }
                return 2;
            }
            if (input.Contains("https://"))
            {
                addr = "";
                Match match1 = Regex.Match(input, @"^(https://)?(?<addr>[^:/]+):?(?<port>\d+)?/?(.*)$");
                if (match1.Success)
                {
                    addr = match1.Groups["addr"].Value;
                    String strPort = match1.Result("${port}");
                    if (!string.IsNullOrEmpty(strPort))
                    {
                        port = Convert.ToInt32(strPort);
                    }
                }
                return 3;
            }
            addr = input;
            return 0;
        }
        /// <summary>
        /// Looks only at the first run of digits and dots in the input, so a scheme or path around
        /// it is ignored. Digits right after the run, following an optional colon, update port even
        /// if the run then turns out not to be an address. The run must split into exactly four
        /// parts. A part that is not a byte sets invalidIp; a wrong part count does not.
        /// </summary>
        public static bool IsIPv4(String input,ref int port, ref bool invalidIp,out string addr)
        {            
            addr = "";
            Match match1 = Regex.Match(input, @"(?<addr>[\d\.]+):?(?<port>\d+)?");
            if (!match1.Success)
            {
                return false;
            }
            addr = match1.Groups["addr"].Value;         
            String strPort = match1.Result("${port}");
            if (!string.IsNullOrEmpty(strPort))
            {
                port = Convert.ToInt32(strPort);
            }
            String[] aAddrs = addr.Split('.');
            if (aAddrs.Length != 4)
            {
                return false;
            }
            for (int nAddr = 0; nAddr < aAddrs.Length; nAddr++)
            {
                if (!byte.TryParse(aAddrs[nAddr], out _))
                {
                    invalidIp = true;
                    return false;
                }
            }
            return true;
        }           

        public static bool IsIPAddress(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length < 7 || input.Length > 15)
                return false;

            string regformat = @"^([1-9]?\d|1\d\d|2[0-4]\d|25[0-5])\.([1-9]?\d|1\d\d|2[0-4]\d|25[0-5])\.([1-9]?\d|1\d\d|2[0-4]\d|25[0-5])\.([1-9]?\d|1\d\d|2[0-4]\d|25[0-5])$";

            Regex regex = new Regex(regformat, RegexOptions.IgnoreCase);

            return regex.IsMatch(input);
        }
        public static string GetGateway()
        {
            string strLocalGateway = "";
            try
            {
                // Takes the first gateway, in WMI order, that answers a ping. Each unreachable
                // gateway can cost up to a second, and any WMI failure yields an empty string.
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                ManagementObjectCollection queryCollection = query.Get();
                foreach (ManagementObject mo in queryCollection)
                {
                    string[] arrGateways = (string[])mo["DefaultIPGateway"];
                    if (arrGateways == null)
                    {
                        continue;
                    }
                    foreach (string strGateway in arrGateways)
                    {
                        if (IsPingIP(strGateway))
                        {
                            strLocalGateway = strGateway;
                            break;
                        }
                    }
                    if (strLocalGateway.Length > 0)
                    {
                        break;
                    }
                }
                return strLocalGateway;
            }
            catch
            {
                return "";
            }
        }

        public static string GetSubnet()
        {
            string strLocalSubnet = "";
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
                ManagementObjectCollection queryCollection = query.Get();
                foreach (ManagementObject mo in queryCollection)
                {
                    // Keeps the first non-empty IPSubnet entry of the first adapter that has one.
                    // It returns an empty string when none does or the query throws.
                    string[] arrSubnets = (string[])mo["IPSubnet"];
                    if (arrSubnets == null)
                    {
                        continue;
                    }
                    foreach (string strSubnet in arrSubnets)
                    {
                        if (strSubnet.Length > 0)
                        {
                            strLocalSubnet = strSubnet;
                            break;
                        }
                    }
                    if (strLocalSubnet.Length > 0)
                    {
                        break;
                    }
                }
                return strLocalSubnet;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// True when the host answers the ping within one second.
        /// </summary>
        public static bool IsPingIP(string strIP)
        {
            try
            {
                // Any exception from Ping, such as an unresolvable name, counts as unreachable.
                using (Ping p = new Ping())
                {
                    return p.Send(strIP, 1000).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
    
}
