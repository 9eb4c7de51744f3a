// Stands in for the host program RTNET_Broker: only the platform this add-on consumes.
namespace RTNET_Broker
{
    public enum StorePlatform
    {
        Renvitec = 4096
    }
}
