/*
 * Holds one shared log4net logger that the SFTP update code writes its debug and error messages
 * to.
 */
using System.Reflection;

namespace Tamir.SharpSsh
{
	/// <summary>
	/// 日志记录的静态类，调用方法：LogHelper.logger.Debug等等
	/// </summary>
	class LogHelper
	{
		public static log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
