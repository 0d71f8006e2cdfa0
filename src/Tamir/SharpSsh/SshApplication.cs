using System;
using System.Windows.Forms;
using Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
	/// <summary>
	/// A delegate to handle specific I/O exceptions
	/// </summary>
	public delegate void IoExceptionEvent(Object Tag);

	/// <summary>
	/// Raised as a transfer's bytes go
	/// </summary>
	public delegate void FileTransferEvent(string src, string dst, long transferredBytes, long totalBytes, string message);
}
