// Stand-in for WMI (System.Management), whose Mono build only throws NotImplementedException. A query for network
// adapters gives one object per network interface that is up and has an address, loopback aside, read from the
// operating system. Nothing is held open, so disposing releases nothing.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementObject : Dictionary<string, object> { }
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString) { }
        public void Dispose() { }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection adapters = new ManagementObjectCollection();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                string[] addresses = adapter.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray();
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && addresses.Length > 0)
                {
                    adapters.Add(new ManagementObject
                    {
                        ["IPAddress"] = addresses,
                        ["MacAddress"] = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                    });
                }
            }
            return adapters;
        }
    }
}
