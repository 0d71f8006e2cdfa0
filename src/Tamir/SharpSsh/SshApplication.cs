using System;
using System.Windows.Forms;
using Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
	/// <summary>
	/// A delegate to handle specific I/O exceptions
	/// </summary>
	public delegate void IoExceptionEvent(Object Tag);
}
