/*
 * Names error kinds, with None as the zero and default value.
 */
namespace Tamir.SharpSsh.jsch
{
	public enum ErrorType
	{
		None,

		///异常，服务端拒绝连接
		HostRefuse,
		/// 登录验证失败
		FailLogin,
		/// 创建操作没执行权限认证
		CreateDirectoryAuthorization
	}

}
