using System;
using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Opens the session channel to the application server. direccion is the server's host and port,
	/// servicio the service's name on it.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }
		
		public ServiceWrapper(String direccion, String servicio)
		{
			var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + direccion + "/" + servicio));
			Channel = factory.CreateChannel();
			// The factory goes with its channel, so a replaced or disposed channel leaves nothing open.
			((ICommunicationObject)Channel).Closed += delegate { factory.Abort(); };
		}
	}
}
