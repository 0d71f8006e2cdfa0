// Example caller of the library: does the calling program's part (log4net on the console, the
// signed-in user for Ftp), runs the call its arguments name and prints what the call returns.
using System;
using System.Linq;
using Client.Pub;
using Client.Pub.ServiceProxyFactoryLib;
using Tamir.SharpSsh;
using Uploader;

class Program
{
    static int Main(string[] args)
    {
        // Sets up log4net with a console appender before any library call, so the library's log
        // lines show beside the printed result.
        log4net.Config.BasicConfigurator.Configure();
        try
        {
            // Run's result prints through ToString, so a bool, int, double or JSON string each
            // comes out as text, with exit code 0.
            Console.WriteLine(Run(args));
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return 1;
        }
    }

    static object Run(string[] a)
    {
        Update update = new Update();
        // With no arguments the empty string falls to default; a command given too few arguments
        // throws IndexOutOfRangeException, which Main prints with exit code 1.
        switch (a.Length > 0 ? a[0] : "")
        {
            case "check": return update.Check(a[1], a[2], a[3], a[4], a[5]);
            case "size": return update.GetTargetSize(a[1], a[2]);
            case "download": return update.Download(a[1], a[2], a[3], a[4], a[5], a[6]);
            case "update": return update.update_dll(a[1], a[2], a[3], a[4], a[5]);
            case "find": return update.findInFile(a[1], a[2]);
            case "put":
            case "get":
            case "ls":
                // sftHelper takes host, user and password, and Connect must follow before Put, Get
                // or GetFileList; Disconnect runs even when Connect fails.
                update.sftHelper(a[1], a[2], a[3]);
                object result;
                if (!update.Connect())
                    result = false;
                else if (a[0] == "put")
                    result = update.Put(a[4], a[5]);
                else if (a[0] == "get")
                    result = update.Get(a[4], a[5]);
                else
                    result = string.Join("\n", update.GetFileList(a[4], a[5]).ToArray());
                update.Disconnect();
                return result;
            case "upload": new SSHFtp(a[1], a[2], a[3]).Upload(a[4], a[5]); return "uploaded";
            // a[4] is the remote folder and every argument from a[5] on is a local file, so
            // "uploadlist h u p /dst x y" sends x and y.
            case "uploadlist": new SSHFtp(a[1], a[2], a[3]).Upload(a.Skip(5).ToList(), a[4]); return "uploaded";
            case "uploaddir": new SSHFtp(a[1], a[2], a[3]).Upload(a[4], a[5], true); return "uploaded";
            case "uploadhome": new SSHFtp(a[1], a[2], a[3]).Upload(a[4]); return "uploaded";
            case "ftp":
                // Ftp.Sftp gets its host and login from these statics, so they are set before it
                // is read.
                ProxyBinding.CurIpAdress = a[1];
                GetUserInfo.GetCurUserInfo.SFTPUSER = a[2];
                GetUserInfo.GetCurUserInfo.SFTPPWD = a[3];
                Sftp sftp = Ftp.Sftp;
                sftp.CheckDir(a[5]);
                sftp.Put(a[4], a[5]);
                Ftp.Close();
                return "uploaded";
            default:
                return "commands: check size download update find put get ls upload uploadlist uploaddir uploadhome ftp";
        }
    }
}
