using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // The contract requires a session, which NetTcpBinding carries. Mono has no Windows
            // transport security, so the binding has none.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
