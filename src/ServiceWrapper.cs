using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens channels of the contract T over net.tcp to the given host and port, at the
    /// contract's name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1)));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
