/*
 * Pairs a gateway's Mac and Name with a GatewayFactory reference.
 */
namespace TempReport.API
{
    public class RegisteredGatewayInfo
    {
        public string Mac { get; set; }
        public string Name { get; set; }
        public GatewayFactory Factory { get; set; }
    }
}
