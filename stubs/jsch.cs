// Replacement for the jsch SSH layer that Update and Sftp call: JSch, Session, Channel, ChannelSftp,
// UserInfo and SftpProgressMonitor, with only the members the code calls. The SSH and SFTP work is
// handed to SSH.NET's SftpClient.
using System;
using System.IO;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Tamir.SharpSsh.jsch
{
	public interface UserInfo
	{
		String getPassword();
	}

	/// <summary>
	/// Told of a put's size, then of each block sent; count returning false stops the put.
	/// </summary>
	public interface SftpProgressMonitor
	{
		void init(string src, string dest, long max);
		bool count(long count);
	}

	public class JSch
	{
		public Session getSession(string user, string host, int port)
		{
			return new Session(user, host, port);
		}
	}

	public class Session
	{
		string m_user, m_host;
		int m_port;
		UserInfo m_userInfo;
		SftpClient m_client;

		internal Session(string user, string host, int port)
		{
			m_user = user;
			m_host = host;
			m_port = port;
		}

		public void setUserInfo(UserInfo userInfo) { m_userInfo = userInfo; }

		/// <summary>
		/// Logs in with the UserInfo's password and opens the SFTP subsystem; throws when the host
		/// refuses or the login fails.
		/// </summary>
		public void connect()
		{
			m_client = new SftpClient(m_host, m_port, m_user, m_userInfo.getPassword());
			m_client.Connect();
		}

		public bool isConnected() { return m_client != null && m_client.IsConnected; }

		public Channel openChannel(string type)
		{
			if (type != "sftp")
				throw new NotSupportedException(type);
			return new ChannelSftp(m_client);
		}

		public void disconnect() { m_client.Disconnect(); }
	}

	/// <summary>
	/// SSH.NET opens the SFTP subsystem with the session, so a channel has nothing of its own to
	/// open or close.
	/// </summary>
	public class Channel
	{
		public void connect() { }

		public void disconnect() { }
	}

	public class ChannelSftp : Channel
	{
		public class LsEntry
		{
			string m_filename;

			internal LsEntry(string filename) { m_filename = filename; }

			public string getFilename() { return m_filename; }
		}

		SftpClient m_client;

		internal ChannelSftp(SftpClient client) { m_client = client; }

		public void put(java.String src, java.String dst)
		{
			put(src, dst, null);
		}

		/// <summary>
		/// Sends the local file src to dst, or into dst under its own name when dst is a remote folder.
		/// </summary>
		public void put(java.String src, java.String dst, SftpProgressMonitor monitor)
		{
			string from = src.ToString(), to = dst.ToString();
			if (m_client.Exists(to) && m_client.GetAttributes(to).IsDirectory)
				to = to.TrimEnd('/') + "/" + Path.GetFileName(from);
			using (FileStream input = File.OpenRead(from))
			using (Stream output = m_client.Create(to))
			{
				if (monitor != null)
					monitor.init(from, to, input.Length);
				byte[] buffer = new byte[32768];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					if (monitor != null && !monitor.count(read))
						break;
				}
			}
		}

		/// <summary>
		/// Fetches the remote file src to dst, or into dst under its own name when dst is a local folder.
		/// </summary>
		public void get(java.String src, java.String dst)
		{
			string from = src.ToString(), to = dst.ToString();
			if (Directory.Exists(to))
				to = Path.Combine(to, Path.GetFileName(from));
			using (Stream input = m_client.OpenRead(from))
			using (FileStream output = File.Create(to))
				input.CopyTo(output);
		}

		/// <summary>
		/// The folder's entries as the server gives them, "." and ".." included, in ordinal name order.
		/// </summary>
		public java.util.Vector ls(java.String path)
		{
			java.util.Vector entries = new java.util.Vector();
			foreach (ISftpFile file in m_client.ListDirectory(path.ToString()).OrderBy(f => f.Name, StringComparer.Ordinal))
				entries.Add(new LsEntry(file.Name));
			return entries;
		}

		public void mkdir(java.String path)
		{
			m_client.CreateDirectory(path.ToString());
		}
	}
}
