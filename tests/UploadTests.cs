/*
 * Runs SSHFtp's uploads, its ChangeDirOrCreate mapping, and Sftp and Ftp directly against the same
 * local server, checking results by reading Home through the local file system. Host, User,
 * Password, Home and Dir come from UpdateTests by the static import. The Sftp port is one static
 * value, so a port set in one case stays for later cases.
 */
using System.Collections.Generic;
using System.IO;
using Tamir.SharpSsh;
using Uploader;
using Xunit;
using static UpdateTests;

// Calls of SSHFtp and Ftp against the local server; uploads go to new folders in the account's home.
public class UploadTests
{
    static string NewRemoteDir()
    {
        return Home + "/" + System.Guid.NewGuid().ToString("N");
    }

    [Fact]
    public void UploadFileMakesMissingFolder()
    {
        string local = Dir(Path.GetTempPath(), "a.txt", "A");
        string dst = NewRemoteDir();
        Sftp.SetSftpPort(1); // SSHFtp must pass on its own port
        // dst doesn't exist yet; with false the first argument is one file, and Upload makes the
        // folder before sending it.
        new SSHFtp(Host, User, Password).Upload(local + "a.txt", dst, false);
        Assert.Equal("A", File.ReadAllText(dst + "/a.txt"));
    }

    [Fact]
    public void UploadListSendsEveryFile()
    {
        string local = Dir(Path.GetTempPath(), "a.txt", "A", "b.txt", "B");
        string dst = NewRemoteDir();
        // The list overload takes the files first and their one target folder second.
        new SSHFtp(Host, User, Password).Upload(new List<string> { local + "a.txt", local + "b.txt" }, dst);
        Assert.Equal("A", File.ReadAllText(dst + "/a.txt"));
        Assert.Equal("B", File.ReadAllText(dst + "/b.txt"));
    }

    [Fact]
    public void UploadDirSendsWholeTree()
    {
        string local = Dir(Path.GetTempPath(), "a.txt", "A", "sub/b.txt", "B", "sub/deep/c.txt", "C");
        string dst = NewRemoteDir();
        // The trailing '/' is trimmed from the local folder; true sends the whole tree, rebuilding
        // sub and sub/deep under dst.
        new SSHFtp(Host, User, Password).Upload(local.TrimEnd('/'), dst, true);
        Assert.Equal("A", File.ReadAllText(dst + "/a.txt"));
        Assert.Equal("B", File.ReadAllText(dst + "/sub/b.txt"));
        Assert.Equal("C", File.ReadAllText(dst + "/sub/deep/c.txt"));
    }

    [Fact]
    public void UploadWithoutTargetGoesToLoginFolder()
    {
        string local = Dir(Path.GetTempPath(), "home.txt", "H");
        // Clears a copy an earlier run left, so the read below sees this upload.
        File.Delete(Home + "/home.txt");
        new SSHFtp(Host, User, Password).Upload(local + "home.txt");
        Assert.Equal("H", File.ReadAllText(Home + "/home.txt"));
    }

    [Fact]
    public void ChangeDirOrCreateMapsFilesAndFolders()
    {
        string local = Dir(Path.GetTempPath(), "a.txt", "A", "sub/b.txt", "B").TrimEnd('/');
        Dictionary<string, string> map;
        List<string> dirs = new List<string>();
        // Each local file, keyed by its full path, maps to its remote folder, and dirs gains the
        // remote folders, here /up before /up/sub.
        new SSHFtp(Host, User, Password).ChangeDirOrCreate(local, "/up", out map, ref dirs);
        Assert.Equal("/up", map[local + "/a.txt"]);
        Assert.Equal("/up/sub", map[local + "/sub/b.txt"]);
        Assert.Equal(new[] { "/up", "/up/sub" }, dirs.ToArray());
    }

    [Fact]
    public void UploadWithWrongPasswordThrows()
    {
        string local = Dir(Path.GetTempPath(), "a.txt", "A");
        Assert.ThrowsAny<System.Exception>(() => new SSHFtp(Host, User, "wrong").Upload(local + "a.txt"));
    }

    [Fact]
    public void PutReportsProgressAndCancelStopsIt()
    {
        // 100000 bytes go in 32768-byte blocks, three full and one of 1696, so progress is raised
        // four times and the last report carries the total.
        string local = Dir(Path.GetTempPath(), "big.bin", new string('x', 100000));
        string dst = NewRemoteDir();
        Sftp.SetSftpPort(2222);
        Sftp sftp = new Sftp("127.0.0.1", User, Password);
        long last = 0;
        sftp.OnTransferProgress += (src, to, transferred, total, message) => last = transferred;
        sftp.Connect();
        sftp.CheckDir(dst);
        sftp.Put(local + "big.bin", dst);
        Assert.Equal(100000, last);
        // The first handler keeps running too; this one cancels on the first block, count then
        // returns false and put stops after writing 32768 bytes, so cut.bin ends shorter.
        sftp.OnTransferProgress += (src, to, transferred, total, message) => sftp.Cancel();
        sftp.Put(local + "big.bin", dst + "/cut.bin");
        sftp.Close();
        Assert.Equal(100000, new FileInfo(dst + "/big.bin").Length);
        Assert.True(new FileInfo(dst + "/cut.bin").Length < 100000);
    }

    [Fact]
    public void FtpGivesConnectedSessionThatCloseEnds()
    {
        // These statics give Ftp.Sftp its host and login; it comes back already connected, and a
        // second read gives the same instance.
        Client.Pub.ServiceProxyFactoryLib.ProxyBinding.CurIpAdress = "127.0.0.1";
        Client.Pub.GetUserInfo.GetCurUserInfo.SFTPUSER = User;
        Client.Pub.GetUserInfo.GetCurUserInfo.SFTPPWD = Password;
        string local = Dir(Path.GetTempPath(), "f.txt", "F");
        string dst = NewRemoteDir();
        Sftp sftp = Ftp.Sftp;
        Assert.True(sftp.Connected);
        Assert.Same(sftp, Ftp.Sftp);
        sftp.CheckDir(dst);
        sftp.Put(local + "f.txt", dst);
        Ftp.Close();
        Assert.False(sftp.Connected);
        Assert.Equal("F", File.ReadAllText(dst + "/f.txt"));
    }
}
