using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Opens a channel of contract T to the application server at host valueA, port valueB.
    /// </summary>
    public class ServiceWrapper<T> {

        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KBiPaEnDWCF"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
