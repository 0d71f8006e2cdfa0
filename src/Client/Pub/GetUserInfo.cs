namespace Client.Pub
{
	/// <summary>
	/// The signed-in user; the calling program sets it when the user signs in.
	/// </summary>
	public class GetUserInfo
	{
		public static CurUserInfo GetCurUserInfo = new CurUserInfo();
	}

	public class CurUserInfo
	{
		public string SFTPUSER;
		public string SFTPPWD;
	}
}
