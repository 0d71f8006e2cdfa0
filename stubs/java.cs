// Replacement for the java.String and java.util.Vector types of the SSH layer that Update calls:
// a string wrapper for paths and the list that ChannelSftp.ls returns.
namespace Tamir.SharpSsh.java
{
	public class String
	{
		string m_value;

		public String(string value) { m_value = value; }

		public static implicit operator String(string value) { return new String(value); }

		public override string ToString() { return m_value; }
	}

	namespace util
	{
		public class Vector : System.Collections.ArrayList
		{
		}
	}
}
