namespace Client.Pub.ServiceProxyFactoryLib
{
	/// <summary>
	/// The server the client program is bound to; the calling program sets it.
	/// </summary>
	public class ProxyBinding
	{
		public static string CurIpAdress;
	}
}
