namespace Tamir.SharpSsh
{
	public class Ftp 
	{
		/// <summary>
		/// Ftp
		/// </summary>
		private static Sftp _sftp;
		/// <summary>
		/// Ftp
		/// </summary>
		public static Sftp Sftp
		{
			get
			{
                string sftpPort = "";
                try
                {
                   // A missing SftpPort key throws here, and the catch below falls back to port
                   // 81.
                   sftpPort = System.Configuration.ConfigurationManager.AppSettings["SftpPort"].Trim();

                }
                catch
                {
                    sftpPort = "81";
                }
                // The port is set before the session is built; a non-numeric setting throws here.
                Sftp.SetSftpPort(System.Convert.ToInt32(sftpPort));
                // A read makes a new session only when none is connected, so reads share the one Close acts on.
                if (_sftp == null || !_sftp.Connected)
                    _sftp = new Sftp(Client.Pub.ServiceProxyFactoryLib.ProxyBinding.CurIpAdress, Client.Pub.GetUserInfo.GetCurUserInfo.SFTPUSER, Client.Pub.GetUserInfo.GetCurUserInfo.SFTPPWD);
                if (!_sftp.Connected)
					_sftp.Connect();
				return _sftp;
			}
		}
		/// <summary>
		/// Close
		/// </summary>
		public static void Close()
		{
			_sftp.Cancel();
			_sftp.Close();
		}

		public Ftp()
		{
		}
    }
}
