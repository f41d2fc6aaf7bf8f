using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the sessioned channel to the application server at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/").CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
