// Stands in for the outside POP3 client library scpl, which no registry serves:
// reads the header fields of a raw message, with only the members that SPAM-Trap calls.
using System;
using System.IO;

namespace scpl
{
	/// <summary>
	/// Header fields of a raw message
	/// </summary>
	public class POPMessage
	{
		public string GetSubject(string message)
		{
			return getHeader(message, "Subject");
		}

		public string GetFrom(string message)
		{
			return getHeader(message, "From");
		}

		public string GetMessID(string message)
		{
			return getHeader(message, "Message-ID");
		}

		public string GetDate(string message)
		{
			return getHeader(message, "Date");
		}

		// The value of the first header with this name, folded lines joined; "" when it has none.
		private string getHeader(string message, string name)
		{
			StringReader reader = new StringReader(message);
			string line, value = null;
			while((line = reader.ReadLine()) != null && line.Length > 0)
			{
				if(value != null)
				{
					if(line[0] != ' ' && line[0] != '\t')
					{
						break;
					}
					value = value + " " + line.Trim();
				}
				else if(line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
				{
					value = line.Substring(name.Length + 1).Trim();
				}
			}
			return value == null ? "" : value;
		}
	}
}
