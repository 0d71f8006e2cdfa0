namespace Tamir.SharpSsh
{
	/// <summary>
	/// SFTP session for uploads: Connect logs in on portSet.sftpPort, Put sends files and raises
	/// OnTransferProgress as the bytes go, Cancel stops a Put under way.
	/// </summary>
	public class Sftp : jsch.SftpProgressMonitor
	{
		string m_host;
		string m_user;
		string m_password;
		jsch.Session m_session;
		jsch.ChannelSftp m_sftp;
		string m_src;
		string m_dst;
		long m_transferred;
		long m_total;
		bool m_cancelled;

		public event FileTransferEvent OnTransferProgress;

		public Sftp(string host, string user, string password)
		{
			m_host = host;
			m_user = user;
			m_password = password;
		}

		public static void SetSftpPort(int port)
		{
			portSet.sftpPort = port;
		}

		public bool Connected
		{
			get { return m_session != null && m_session.isConnected(); }
		}

		public void Connect()
		{
			m_session = new jsch.JSch().getSession(m_user, m_host, portSet.sftpPort);
			MyUserInfo ui = new MyUserInfo();
			ui.setPassword(m_password);
			m_session.setUserInfo(ui);
			m_session.connect();
			m_sftp = (jsch.ChannelSftp)m_session.openChannel("sftp");
			m_sftp.connect();
		}

		public void Close()
		{
			m_sftp.disconnect();
			m_session.disconnect();
		}

		/// <summary>
		/// Sends a local file into a remote folder under its own name, or to a remote file path.
		/// </summary>
		public void Put(string fromFilePath, string toFilePath)
		{
			m_cancelled = false;
			m_sftp.put(fromFilePath, toFilePath, this);
		}

		/// <summary>
		/// Sends a local file to the login folder.
		/// </summary>
		public void Put(string fromFilePath)
		{
			Put(fromFilePath, ".");
		}

		public void Cancel()
		{
			m_cancelled = true;
		}

		/// <summary>
		/// Makes the remote folder when it is missing; its parent must be there already.
		/// </summary>
		public void CheckDir(string dir)
		{
			try
			{
				m_sftp.ls(dir);
			}
			catch
			{
				m_sftp.mkdir(dir);
			}
		}

		void jsch.SftpProgressMonitor.init(string src, string dest, long max)
		{
			m_src = src;
			m_dst = dest;
			m_total = max;
			m_transferred = 0;
		}

		bool jsch.SftpProgressMonitor.count(long count)
		{
			m_transferred += count;
			if (OnTransferProgress != null)
				OnTransferProgress(m_src, m_dst, m_transferred, m_total, "Uploading");
			return !m_cancelled;
		}
	}
}
