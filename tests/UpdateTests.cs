/*
 * Runs Update against the SFTP server on port 2222 of this machine, so the account's home is both
 * a remote folder and a local path the tests write and read directly. Dir gives each case new
 * folders, locally under the temp path and remotely under Home. Version files are comma-separated
 * key=value pairs, and the cases pin how versions are compared and files picked.
 */
using System;
using System.IO;
using Tamir.SharpSsh;
using Xunit;

// Calls of Update against the local server that sftp-server.sh starts; remote files are laid by the
// test (run as root) straight into the account's home.
public class UpdateTests
{
    public const string Host = "127.0.0.1:2222", User = "sftpuser", Password = "sftppass", Home = "/home/sftpuser";
    const string RemoteVersion = "version=2.0.0.0,old=1.5.0.0,full=./full.exe,fullsize=12.5,patch=./patch.exe,patchsize=3.5";

    // A new folder under root holding the given files (name, text, name, text...), with a trailing '/'.
    public static string Dir(string root, params string[] nameAndText)
    {
        // The trailing '/' lets callers add names by plain concatenation, as in localPath +
        // "update/tmp.exe".
        string dir = Path.Combine(root, Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(dir);
        for (int i = 0; i < nameAndText.Length; i += 2)
        {
            // Names may hold subfolders such as "lib/a.dll", so the parent is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(dir + nameAndText[i]));
            File.WriteAllText(dir + nameAndText[i], nameAndText[i + 1]);
        }
        return dir;
    }

    static string Remote()
    {
        return Dir(Home, "version", RemoteVersion, "full.exe", "FULL", "patch.exe", "PATCH");
    }

    [Theory]
    [InlineData("1.0.0.0", Password, "{\"retCode\":\"0000\", \"upgrade\":\"1\"}")]
    [InlineData("1.6.0.0", Password, "{\"retCode\":\"0000\", \"upgrade\":\"0\"}")]
    [InlineData("2.0.0.0", Password, "{\"retCode\":\"9999\", \"upgrade\":\"\"}")]
    [InlineData("1.0.0.0", "wrong", "{\"retCode\":\"9999\", \"upgrade\":\"\"}")]
    public void CheckComparesLocalWithRemoteVersions(string local, string password, string expected)
    {
        string localPath = Dir(Path.GetTempPath(), "version", "version=" + local + ",x=y");
        Assert.Equal(expected, new Update().Check(Host, User, password, Remote(), localPath));
    }

    [Fact]
    public void GetTargetSizeReadsFullOrPatchSize()
    {
        // GetTargetSize reads update/version under the local path; "1" picks fullsize 12.5 and "0"
        // patchsize 3.5.
        string localPath = Dir(Path.GetTempPath(), "update/version", RemoteVersion);
        Assert.Equal(12.5, new Update().GetTargetSize(localPath, "1"));
        Assert.Equal(3.5, new Update().GetTargetSize(localPath, "0"));
    }

    [Theory]
    [InlineData("1", "FULL")]
    [InlineData("0", "PATCH")]
    public void DownloadFetchesTargetToTmpExe(string upgrade, string content)
    {
        string localPath = Dir(Path.GetTempPath());
        Assert.Equal(1, new Update().Download(Host, User, Password, Remote(), localPath, upgrade));
        // The local folder starts empty, so Download makes the update subfolder; "1" fetches
        // full.exe and "0" patch.exe into tmp.exe.
        Assert.Equal(content, File.ReadAllText(localPath + "update/tmp.exe"));
    }

    [Fact]
    public void DownloadFailsOnWrongPassword()
    {
        Assert.Equal(-1, new Update().Download(Host, User, "wrong", Remote(), Dir(Path.GetTempPath()), "1"));
    }

    [Theory]
    [InlineData("version=1.0.0.0,path=./old", 1, true)]
    [InlineData("version=2.0.0.0,path=./app.dll", 0, false)]
    [InlineData(null, 1, true)]
    public void UpdateDllFetchesFileWhenRemoteIsNewer(string localVersion, int expected, bool fetched)
    {
        string serPath = Dir(Home, "version", "version=2.0.0.0,path=./app.dll", "app.dll", "NEW");
        string locPath = localVersion == null ? Dir(Path.GetTempPath()) : Dir(Path.GetTempPath(), "version", localVersion);
        // An older local version, or no local version file at all, gives 1 and fetches app.dll; an
        // equal version gives 0 and fetches nothing.
        Assert.Equal(expected, new Update().update_dll(Host, User, Password, serPath, locPath));
        Assert.Equal(fetched, File.Exists(locPath + "app.dll"));
        if (fetched)
            Assert.Equal("version=2.0.0.0,path=./app.dll", File.ReadAllText(locPath + "version"));
    }

    // A folder counts as fetched only when every file came; a missing local or remote folder fails it.
    [Theory]
    [InlineData("./lib/", "lib/keep", 1)]
    [InlineData("./lib/", "other", 0)]
    [InlineData("./none/", "none/keep", 0)]
    public void UpdateDllFetchesEveryFileOfAFolder(string path, string localFile, int expected)
    {
        string serPath = Dir(Home, "version", "version=2.0.0.0,path=" + path, "lib/a.dll", "A", "lib/b.dll", "B");
        // The empty file decides whether a local lib folder exists: "lib/keep" makes it and
        // "other" leaves it out, while "./none/" names a remote folder that isn't there.
        string locPath = Dir(Path.GetTempPath(), localFile, "");
        Assert.Equal(expected, new Update().update_dll(Host, User, Password, serPath, locPath));
        if (expected == 1)
        {
            Assert.Equal("A", File.ReadAllText(locPath + "lib/a.dll"));
            Assert.Equal("B", File.ReadAllText(locPath + "lib/b.dll"));
        }
    }

    [Fact]
    public void PutGetAndGetFileListRoundTrip()
    {
        string local = Dir(Path.GetTempPath(), "sent.txt", "hello");
        string remote = Remote();
        Update update = new Update();
        update.sftHelper(Host, User, Password);
        Assert.True(update.Connect());
        Assert.True(update.Connected);
        Assert.True(update.Put(local + "sent.txt", Home));
        string back = Dir(Path.GetTempPath());
        // Get into a local folder keeps the remote name; a missing remote file gives false instead
        // of throwing.
        Assert.True(update.Get("/home/sftpuser/sent.txt", back));
        Assert.Equal("hello", File.ReadAllText(back + "sent.txt"));
        Assert.False(update.Get(remote + "missing", back));
        Assert.Equal(new[] { "full.exe", "patch.exe" }, update.GetFileList(remote, ".exe").ToArray());
        update.Disconnect();
        Assert.False(update.Connected);
    }

    [Fact]
    public void FindInFileGivesWordPosition()
    {
        string file = Dir(Path.GetTempPath(), "f", "ab,path=x") + "f";
        // The result is the zero-based index where the word starts in the file's text: "path"
        // starts at 3 in "ab,path=x", and an absent word gives -1.
        Assert.Equal(3, new Update().findInFile(file, "path"));
        Assert.Equal(-1, new Update().findInFile(file, "none"));
    }
}
