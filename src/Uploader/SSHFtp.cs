/*
 * Uploads local files or whole directory trees to a remote host over SFTP through the Sftp class,
 * using the host, port and credentials stored by the constructor. Each Upload call opens its own
 * connection: it sets the port on the Sftp type, builds a new Sftp, subscribes the progress
 * handler, connects, puts the files and closes. Directory uploads first walk the local tree with
 * GetFiles and GetDirectorys. ChangeDirOrCreate then maps each local directory to a remote path,
 * so CheckDir runs on every target directory before any file is put.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using Tamir.SharpSsh;
using Tamir.SharpSsh.jsch;

namespace Uploader
{
    public class SSHFtp
    {
        string m_host = "";
        string m_user = "";
        string m_pwd = "";
        int m_port = 22;
        public string UserName
        {
            get
            {
                return m_user;
            }
        }
        
        /// <summary>
        /// Takes the port from an optional ":port" suffix, for example "host:2222" gives port 2222
        /// and plain "host" keeps 22; a non-numeric suffix makes int.Parse throw, and text after a
        /// second colon is ignored.
        /// </summary>
        public SSHFtp(string host, string user, string pwd)
        {
            string[] arr = host.Split(':');
            int port = 22;
            if (arr.Length > 1)
                port = int.Parse(arr[1]);
            m_host = arr[0];
            m_user = user;
            m_pwd = pwd;
            m_port = port;
        }
        float lastProgressPer = 0;
        public void Upload(string file, string dstFile)
        {
            lastProgressPer = 0;
            // The port is set on the Sftp type, not on the instance, so it comes before each new
            // Sftp is built.
            Sftp.SetSftpPort(m_port);
            Sftp sftp = new Sftp(m_host, m_user, m_pwd);
            sftp.OnTransferProgress += new FileTransferEvent(sftp_OnTransferProgress);
            sftp.Connect();
            sftp.CheckDir(dstFile);
            sftp.Put(file, dstFile);
            sftp.Close();
        }
        public void Upload(List<string> fileList, string dstFile)
        {
            lastProgressPer = 0;
            Sftp.SetSftpPort(m_port);
            Sftp sftp = new Sftp(m_host, m_user, m_pwd);
            sftp.OnTransferProgress += new FileTransferEvent(sftp_OnTransferProgress);
            sftp.Connect();
            sftp.CheckDir(dstFile);
            foreach (string item in fileList)
            {
                // Every file is put to the same dstFile target.
                sftp.Put(item, dstFile);
            }
            sftp.Close();
        }

        /// <summary>
        /// Appends to the caller's toBeCreateDirList instead of replacing it, and returns the local
        /// directory list with the root first. A remote path swaps the root prefix for dstDir and
        /// turns backslashes into slashes: with dir "C:\a" and dstDir "/srv", "C:\a\b" gives
        /// "/srv/b" and the root gives "/srv".
        /// </summary>
        public List<string> ChangeDirOrCreate(string dir, string dstDir, out Dictionary<string, string> fileMsgDic, ref List<string> toBeCreateDirList)
        {
            fileMsgDic = new Dictionary<string, string>();

            List<string> lstDirect = new List<string>();

            List<FileInfo> lstFiles = this.GetFiles(dir, ref lstDirect);
            foreach (FileInfo fi in lstFiles)
            {
                // The dictionary value is the remote directory, not a file name, so Put is given a
                // folder for each file.
                string destPath = dstDir + fi.DirectoryName.Substring(dir.Length).Replace(@"\", "/");
                fileMsgDic.Add(fi.FullName, destPath);
            }

            foreach (string path in lstDirect)
            {
                string destPath = dstDir + path.Substring(dir.Length).Replace(@"\", "/");
                toBeCreateDirList.Add(destPath);
            }

            return lstDirect;
        }

        public void Upload(string dir, string dstDir, bool isDir)
        {
            if (isDir)
            {
                lastProgressPer = 0;
                Sftp.SetSftpPort(m_port);
                Sftp sftp = new Sftp(m_host, m_user, m_pwd);
                sftp.OnTransferProgress += new FileTransferEvent(sftp_OnTransferProgress);

                Dictionary<string, string> fileMsgDic;
                List<string> toBeCreateDirList = new List<string>();
                // The local tree is walked before Connect, so no connection is open during the
                // file scan.
                ChangeDirOrCreate(dir, dstDir, out fileMsgDic, ref toBeCreateDirList);

                sftp.Connect();
                // Parents come before their children because GetDirectorys adds each directory
                // before it recurses into it.
                foreach (string dstPath in toBeCreateDirList)
                {
                    sftp.CheckDir(dstPath);
                }

                //再上传文件
                foreach (var fileMsgKv in fileMsgDic)
                {
                    sftp.Put(fileMsgKv.Key, fileMsgKv.Value);
                }

                sftp.Close();
            }
            else
            {
                Upload(dir, dstDir);
            }
        }

        List<FileInfo> GetFiles(string strPath, ref List<string> lstDirect)
        {
            List<FileInfo> lstFiles = new List<FileInfo>();

            lstDirect.Add(strPath);
            DirectoryInfo dirInfo = null;
            this.GetDirectorys(strPath, ref lstDirect);
            // Only the top-level files of each listed directory are taken; a directory that cannot
            // be read is skipped silently.
            foreach (string s in lstDirect)
            {
                try
                {
                    dirInfo = new DirectoryInfo(s);
                    lstFiles.AddRange(dirInfo.GetFiles());
                }
                catch
                {
                }
            }

            return lstFiles;
        }

        private void GetDirectorys(string strPath, ref List<string> lstDirect)
        {
            DirectoryInfo thisDir = new DirectoryInfo(strPath);
            // This call is outside the try, so an unreadable starting directory throws, while a
            // failure deeper down is caught after that directory has already been added.
            DirectoryInfo[] subDirs = thisDir.GetDirectories();
            foreach (DirectoryInfo dr in subDirs)
            {
                try
                {
                    lstDirect.Add(dr.FullName);
                    this.GetDirectorys(dr.FullName, ref lstDirect);

                }
                catch
                {
                }
            }
        }
        public void Upload(string file)
        {
            lastProgressPer = 0;
            Sftp.SetSftpPort(m_port);
            Sftp sftp = new Sftp(m_host, m_user, m_pwd);
            sftp.OnTransferProgress += new FileTransferEvent(sftp_OnTransferProgress);
            sftp.Connect();
            sftp.Put(file);
            sftp.Close();
        }
        /// <summary>
        /// Receives the source, the destination and the byte counts for each progress event, but
        /// takes no action on them.
        /// </summary>
        void sftp_OnTransferProgress(string src, string dst, long transferredBytes, long totalBytes, string message)
        {
        }
    }
}
