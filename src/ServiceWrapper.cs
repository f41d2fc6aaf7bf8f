using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the sessioned channel to the application server: valueA is its host name, valueB its
    /// TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/").CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
