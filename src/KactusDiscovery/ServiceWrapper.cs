using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server at net.tcp://valueA:valueB/, where
    /// valueA is the host name and valueB the TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // The contract requires a session, which NetTcpBinding carries. Mono has no Windows
            // transport security, so the binding has none.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
