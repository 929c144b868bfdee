/*
 * Holds a gateway's MAC, name and IP address, all assigned by the constructor and publicly
 * settable.
 */
namespace TempReport.API
{
    public class GatewayInfo
    {
		public string MAC { get; set; }
		public string Name { get; set; }
		public string IPAddress { get; set; }

		public GatewayInfo(string mac, string name, string ipaddress)
		{
			MAC = mac;
			Name = name;
			IPAddress = ipaddress;
		}
    }
}
