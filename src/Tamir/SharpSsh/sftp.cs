/*
 * Checks for and downloads application updates over SFTP by comparing comma-separated "key=value"
 * version files. Check, Download and update_dll open a session through sftHelper and Connect,
 * fetch the remote version file with Get into a local "update" or "temp" folder, parse fields
 * split on ',' and '=', and disconnect when finished. GetTargetSize only reads the remote version
 * file that Check or Download already saved. The session, channel and sftp fields are shared
 * state: sftHelper must run before Connected, Connect or Disconnect, and Connect must succeed
 * before Get, Put or GetFileList.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using java = Tamir.SharpSsh.java;
using jsch = Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
	/// <summary>
	/// Supplies the stored password to the session and answers true to every prompt, so connecting
	/// never waits on a user.
	/// </summary>
	internal class MyUserInfo : jsch.UserInfo
	{
		String passwd;
		public String getPassword() { return passwd; }
		public void setPassword(String passwd) { this.passwd = passwd; }
		public String getPassphrase() { return null; }
		public bool promptPassphrase(String message) { return true; }
		public bool promptPassword(String message) { return true; }
		public bool promptYesNo(String message) { return true; }
		public void showMessage(String message) { }
	}

	/// <summary>
	/// C#_SFTP自动更新客户端封装类。
	/// 限制：
	/// 1、未指定端口时，sftp端口默认为2121
	/// 封装说明：
	/// 1、获取远端xml文件进行版本对比
	/// 2、版本号为主版本号
	/// 3、自动更新为更新整个文件夹
	/// 4、XML更新在服务端来实现
	/// </summary>
	public class Update
	{
		jsch.Session m_session;
		jsch.Channel m_channel;
		jsch.ChannelSftp m_sftp;

		/// <summary>
		/// Returns -1 only when Connect fails and the session is still not connected. Otherwise it
		/// downloads the remote "version" into localPath+"update" and returns -1 if that fails. The
		/// other two downloads are best effort and their results are ignored. localPath is
		/// concatenated directly, so it needs a trailing separator.
		/// </summary>
		int GetRemoteVersion(string host, string user, string passwd, string remotePath, string localPath)
		{
			sftHelper(host, user, passwd);
			if (!Connect() && !this.Connected)
			{
				return -1;
			}
			else
			{
				if (!Directory.Exists(localPath + "update"))
				{
					Directory.CreateDirectory(localPath + "update");
				}
				LogHelper.logger.Debug("Get Remote Version");
				if (!Get(remotePath + "/version", localPath + "update"))
					return -1;
				Get("/upload/update/Area/Area.xml", localPath);
				Get(remotePath + "/ReadMe.txt", localPath + "update");
				LogHelper.logger.Debug("DONE");
				return 0;
			}
		}

		/// <summary>
		/// Both version files use the first field's value as the main version. The remote file's
		/// second field is the oldest version still allowed. Example: local "version=1.0", remote
		/// "version=2.0,old=1.5" gives 2.0 &gt; 1.0 and 1.5 &gt; 1.0, so upgrade "1"; with old=0.9
		/// it gives upgrade "0". "9999" covers failure, parse errors and "no newer version".
		/// </summary>
		public string Check(string host, string user, string passwd, string remotePath, string localPath)
		{
			try
			{
				if (GetRemoteVersion(host, user, passwd, remotePath, localPath) != 0)
				{
					Disconnect();
					return "{\"retCode\":\"9999\", \"upgrade\":\"\"}";
				}
				else
				{
					//读取本地 version 文件
					StreamReader readerPath = System.IO.File.OpenText(localPath + "//version");
					string version = readerPath.ReadToEnd();
					readerPath.Close();
					LogHelper.logger.Debug("读取的本地version文件 :" + version);
					string version_local = version.Split(',')[0].Split('=')[1];
					LogHelper.logger.Debug("version = " + version_local);

					//读取远端 version 文件
					StreamReader readerPath_rem = System.IO.File.OpenText(localPath + "update\\version");
					string version_remote = readerPath_rem.ReadToEnd();
					readerPath_rem.Close();
					LogHelper.logger.Debug("读取的远端version文件 :" + version_remote);
					string version_remote_main = version_remote.Split(',')[0].Split('=')[1];
					LogHelper.logger.Debug("version = " + version_remote_main);
					string version_remote_old = version_remote.Split(',')[1].Split('=')[1];
					LogHelper.logger.Debug("version_old = " + version_remote_old);

					//版本号对比
					Version version1 = new Version(version_local);
					Version version2_1 = new Version(version_remote_main);
					Version version2_2 = new Version(version_remote_old);
					if (version2_1 > version1)
					{
						if (version2_2 > version1)
						{
							Disconnect();
							return "{\"retCode\":\"0000\", \"upgrade\":\"1\"}";//需要强制更新
						}
						Disconnect();
						return "{\"retCode\":\"0000\", \"upgrade\":\"0\"}";//需要更新
					}
					Disconnect();
					return "{\"retCode\":\"9999\", \"upgrade\":\"\"}";//不需要更新
				}
			}
			catch (Exception ex)
			{
				LogHelper.logger.Error(ex.Message);
				Disconnect();
				return "{\"retCode\":\"9999\", \"upgrade\":\"\"}";
			}
		}

		/// <summary>
		/// Reads the size from field 3 (upgrade "1") or field 5 (otherwise) of the already
		/// downloaded remote version file. If reading fails, tmpSize stays "0" and 0 is returned.
		/// </summary>
		public double GetTargetSize(string localPath, string upgrade)
		{
			string tmpSize = "0";
			//读取远端 version 文件
			try
			{
				StreamReader readerPath_rem = System.IO.File.OpenText(localPath + "update\\version");
				string version_remote = readerPath_rem.ReadToEnd();
				readerPath_rem.Close();
				LogHelper.logger.Debug("读取的远端version文件 :" + version_remote);
				//获取对应的字段
				if (upgrade == "1")
				{
					tmpSize = version_remote.Split(',')[3].Split('=')[1];
					LogHelper.logger.Debug("version = " + tmpSize);
				}
				else
				{
					tmpSize = version_remote.Split(',')[5].Split('=')[1];
					LogHelper.logger.Debug("version = " + tmpSize);
				}
			}
			catch (Exception ex)
			{
				LogHelper.logger.Error(ex.Message);
			}
			return Double.Parse(tmpSize);
		}

		/// <summary>
		/// Returns GetRemoteVersion's -1 on connection or version failure, -1 on any exception, 1
		/// when the target downloaded, and 0 otherwise.
		/// </summary>
		public int Download(string host, string user, string passwd, string remotePath, string localPath, string upgrade)
		{
			try
			{
				//获取远端 version 文件
				int flag = GetRemoteVersion(host, user, passwd, remotePath, localPath);
				if (flag != 0)
				{
					Disconnect();
					return flag;
				}
				else
				{
					//读取远端 version 文件
					StreamReader readerPath_rem = System.IO.File.OpenText(localPath + "update\\version");
					string version_remote = readerPath_rem.ReadToEnd();
					readerPath_rem.Close();
					LogHelper.logger.Debug("读取远端 version 文件 == " + version_remote);

					//获取对应的字段
					string target = "";
					if (upgrade == "1")
					{
						// The target is the second '/'-separated segment of field 2 (forced
						// upgrade) or field 4. For example, "x=./app.exe" yields "app.exe".
						target = version_remote.Split(',')[2].Split('/')[1];
					}
					else
					{
						target = version_remote.Split(',')[4].Split('/')[1];
					}
					LogHelper.logger.Debug("target == " + target);

					LogHelper.logger.Debug("remotePath == " + remotePath + target);
					localPath = localPath + "update\\";
					LogHelper.logger.Debug("localPath == " + localPath + "tmp.exe");

					//下载目标文件
					Get(remotePath + "/version", localPath);
					int ret = 0;
					// A single file is saved under the fixed name tmp.exe in the update folder. A
					// name ending in '/' is treated as a directory and copied entry by entry.
					if (target[target.Length - 1] != '/')
					{
						LogHelper.logger.Debug(target);
						if (Get(remotePath + target, localPath + "tmp.exe") == true)
						{
							LogHelper.logger.Debug("异常");
							ret = 1;
						}
					}
					else
					{
						ArrayList alist = GetFileList(remotePath + target, "");
						// The loop starts at 1, so the first listed entry is never fetched.
						// Reaching the end without a failed Get sets ret to 1, including when the
						// list has one or zero entries.
						int index = 1;
						for (; index < alist.Count; index++)
						{
							if (Get(remotePath + target + "/" + alist[index].ToString(), localPath + target) == false)
							{
								ret = 0;
								break;
							}
						}
						if (index == alist.Count)
							ret = 1;
					}

					Disconnect();
					return ret;
				}
			}
			catch (Exception ex)
			{
				LogHelper.logger.Error(ex.Message);
				Disconnect();
				return -1;
			}
		}

		/// <summary>
		/// Unlike Download, this method never throws to a wrapper. A missing or unreadable file
		/// raises directly to the caller.
		/// </summary>
		public int update_dll(string host, string user, string passwd, string serPath, string locPath)
		{
			int flag = 0;
			int index;
			int index2;
			int k = 0;
			sftHelper(host, user, passwd);
			if (!Connect() && !Connected)
				return -1;

			if (!Directory.Exists(locPath + "temp"))
				Directory.CreateDirectory(locPath + "temp");

			string version1, version2, path;
			Get(serPath + "/version", locPath + "temp");

			if (File.Exists(locPath + "version"))
			{
				#region 存在version
				//读取本地 version 文件
				StreamReader readerPath = File.OpenText(locPath + "version");
				string source = readerPath.ReadToEnd();
				readerPath.Close();

				index = source.IndexOf("version");   //返回version在source当中的位置
				index2 = source.IndexOf(",");
				//取出version 版本号
				if (index2 > index)
					version1 = source.Substring(index + 8, index2 - index - 8);
				else
				{
					Disconnect();
					return -1;
				}

				//读取远端 version 文件
				StreamReader readerPath_temp = System.IO.File.OpenText(locPath + "temp\\version");
				string source_temp = readerPath_temp.ReadToEnd();
				readerPath_temp.Close();

				index = source_temp.IndexOf("version");   //返回version在source当中的位置
				index2 = source_temp.IndexOf(",");
				//取出version 版本号
				if (index2 > index)
					version2 = source_temp.Substring(index + 8, index2 - index - 8);
				else
				{
					Disconnect();
					return -1;
				}

				Version version2_num = new Version(version2);
				Version version1_num = new Version(version1);

				if (version2_num > version1_num)
				{
					// Skips the 7 characters of ",path=." plus one more. For ",path=./bin/", path
					// becomes "bin/". It takes everything to the end of the text.
					path = source_temp.Substring(source_temp.IndexOf(",path=.") + 8, source_temp.Length - source_temp.IndexOf(",path=.") - 8);

					// The remote version file replaces the local one before the payload is
					// fetched, so the new version is recorded even if the payload download fails.
					if (locPath == "")
						Get(serPath + "/version", ".");
					else
						Get(serPath + "/version", locPath);

					// An empty path would throw here, because path.Length - 1 is -1.
					char lastChar = path[path.Length - 1];
					if (lastChar != '/')
					{
						if (Get(serPath + path, locPath + path) == true)
							flag = 1;
					}
					if (lastChar == '/')
					{
						ArrayList alist = GetFileList(serPath + path, "");
						for (k = 1; k < alist.Count; k++)
						{
							if (Get(serPath + path + "/" + alist[k].ToString(), locPath + path) == false)
							{
								flag = 0;
								break;
							}
						}
						if (k == alist.Count)
						{
							flag = 1;
						}
					}
				}
			#endregion
			}
			else
			{
				//读取远端 version 文件
				StreamReader readerPath_temp = System.IO.File.OpenText(locPath + "temp\\version");
				string source_temp = readerPath_temp.ReadToEnd();
				readerPath_temp.Close();

				path = source_temp.Substring(source_temp.IndexOf(",path=.") + 8, source_temp.Length - source_temp.IndexOf(",path=.") - 8);

				Get(serPath + "/version", locPath);

				char lastChar = path[path.Length - 1];
				if (lastChar != '/')
				{
					if (Get(serPath + path, locPath + path) == true)
						flag = 1;
				}
				if (lastChar == '/')
				{
					ArrayList alist = GetFileList(serPath + path, "");
					for (k = 1; k < alist.Count; k++)
					{
						if (Get(serPath + path + "/" + alist[k].ToString(), locPath + path) == false)
						{
							flag = 0;
							break;
						}
					}
					if (k == alist.Count)
					{
						flag = 1;
					}
				}
			}

			Disconnect();
			return flag;
		}

		/// <summary>
		/// Only builds the session and does not connect. The text after ':' is the port: "host:22"
		/// gives port 22, and a plain "host" gives 2121. int.Parse throws on a non-numeric port.
		/// </summary>
		public void sftHelper(String host, String user, String passwd)
		{
			jsch.JSch jsch = new jsch.JSch();

			String[] tmp = host.Split(new Char[] { ':' });
			int port = 2121;
			if (tmp.Length > 1)
				port = int.Parse(tmp[1]);

			m_session = jsch.getSession(user, tmp[0], port);
			MyUserInfo ui = new MyUserInfo();
			ui.setPassword(passwd);
			m_session.setUserInfo(ui);
		}

		public bool Connected
		{
			// Throws NullReferenceException if sftHelper has not set m_session yet.
			get { return m_session.isConnected(); }
		}

		/// <summary>
		/// Does nothing when the session is already connected, so it keeps any existing channel.
		/// Any failure during session or channel setup is swallowed and returns false.
		/// </summary>
		public bool Connect()
		{
			try
			{
				if (!Connected)
				{
					m_session.connect();
					m_channel = m_session.openChannel("sftp");
					m_channel.connect();
					m_sftp = (jsch.ChannelSftp)m_channel;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void Disconnect()
		{
			// The channel is closed before the session that carries it.
			if (Connected)
			{
				m_channel.disconnect();
				m_session.disconnect();
			}
		}

		public bool Put(String localPath, String remotePath)
		{
			try
			{
				m_sftp.put(localPath, remotePath);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns false instead of throwing, so callers must check the result. Errors are logged
		/// with the full exception.
		/// </summary>
		public bool Get(String remotePath, String localPath)
		{
			try
			{
				LogHelper.logger.Debug(remotePath);
				LogHelper.logger.Debug(localPath);

				m_sftp.get(remotePath, localPath);
				return true;
			}
			catch (Exception ex)
			{
				LogHelper.logger.Error(ex);
				return false;
			}
		}

		public ArrayList GetFileList(String remotePath, String fileType)
		{
			try
			{
				java.util.Vector vs = m_sftp.ls(remotePath);

				ArrayList FileList = new ArrayList();
				foreach (Object obj in vs)
				{
					jsch.ChannelSftp.LsEntry entry = (jsch.ChannelSftp.LsEntry)obj;
					string str = entry.getFilename();

					// Keeps names that end with fileType and are at least two characters longer
					// than it. With fileType "" every name longer than one character passes,
					// including "..".
					if (str.Length > fileType.Length + 1 && fileType == str.Substring(str.Length - fileType.Length))
						FileList.Add(str);
				}

				return FileList;
			}
			catch (Exception ex)
			{
				LogHelper.logger.Error(ex);
				return new ArrayList();
			}
		}

		public int findInFile(string filename, string word)
		{
			//打开指定文件
			System.IO.StreamReader str = System.IO.File.OpenText(filename);
			//真取文件内容到字符串
			string source = str.ReadToEnd();
			str.Close();

			//返回第一个字母name在source当中的位置
			return source.IndexOf(word);
		}
	}
}
