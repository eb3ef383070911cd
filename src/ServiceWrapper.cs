using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens channels of the contract T over net.tcp to host valueA and port valueB, at the
    /// contract's name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name.Substring(1)));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
