using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp, con sesion) hacia el servidor de aplicaciones servidor:puerto
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            // The binding and security mode must match the server's endpoint, or the channel
            // cannot open.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
