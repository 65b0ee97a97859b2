namespace ET
{
	/// <summary>
	/// Give server startup capability
	/// </summary>
	public class ServerStartup
	{
		public ServerStartup()
		{					
			System.Runtime.Remoting.Channels.IChannel chan=new System.Runtime.Remoting.Channels.Http.HttpChannel(1985);		

			// Only one channel named http can be registered per process, so constructing this
			// class twice throws.
			System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(chan);//have to register before RemotingConfigration
			// Singleton means all clients share one PerformanceManager and its state.
			System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(ET.PerformanceManager),"PerformanceManager.soap",System.Runtime.Remoting.WellKnownObjectMode.Singleton);
			
				}
	}
}
