// Stands in for the outside POP3 client library scpl, which no registry serves:
// a plain POP3 client over a TcpClient, with only the members that SPAM-Trap calls.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace scpl
{
	/// <summary>
	/// POP3 connection to the user's mail server
	/// </summary>
	public class POP3
	{
		private TcpClient client;
		private NetworkStream stream;
		private BufferedStream input;

		/// <summary>
		/// Connects to the server
		/// </summary>
		/// <returns>the server's greeting, or a text starting with "Error"</returns>
		public string Open(string host, int port)
		{
			try
			{
				client = new TcpClient(host, port);
				stream = client.GetStream();
				input = new BufferedStream(stream);
				return readLine();
			}
			catch(Exception e)
			{
				return "Error: " + e.Message;
			}
		}

		public string sendUser(string user)
		{
			return sendCommand("USER " + user + "\r\n");
		}

		public string sendPass(string pass)
		{
			return sendCommand("PASS " + pass + "\r\n");
		}

		public string GetStat()
		{
			return sendCommand("STAT\r\n");
		}

		public string GetList()
		{
			return sendMultiLine("LIST\r\n");
		}

		public string GetList(int message)
		{
			return sendCommand("LIST " + message + "\r\n");
		}

		public string GetUidl()
		{
			return sendMultiLine("UIDL\r\n");
		}

		public string GetUidl(int message)
		{
			return sendCommand("UIDL " + message + "\r\n");
		}

		public string GetTop(int message)
		{
			return sendMultiLine("TOP " + message + "\r\n");
		}

		public string GetTop(int message, int lines)
		{
			return sendMultiLine("TOP " + message + " " + lines + "\r\n");
		}

		public string Retr(int message)
		{
			return sendMultiLine("RETR " + message + "\r\n");
		}

		public string Dele(int message)
		{
			return sendCommand("DELE " + message + "\r\n");
		}

		public string Rset()
		{
			return sendCommand("RSET\r\n");
		}

		public string GetNoop()
		{
			return sendCommand("NOOP\r\n");
		}

		/// <summary>
		/// Ends the session; never throws, also when not connected
		/// </summary>
		public string Quit()
		{
			try
			{
				return sendCommand("QUIT\r\n");
			}
			catch(Exception e)
			{
				return "-ERR " + e.Message + "\r\n";
			}
			finally
			{
				if(client!=null)
				{
					client.Close();
				}
				client=null;
			}
		}

		/// <summary>
		/// Sends a command line as given, CRLF included
		/// </summary>
		/// <returns>the server's one line answer, CRLF included</returns>
		public string sendCommand(string command)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(command);
			stream.Write(bytes,0,bytes.Length);
			return readLine();
		}

		// A multi-line answer runs up to and including the line ".\r\n".
		private string sendMultiLine(string command)
		{
			StringBuilder answer = new StringBuilder(sendCommand(command));
			if(answer.ToString().StartsWith("+OK"))
			{
				string line;
				do
				{
					line = readLine();
					answer.Append(line);
				}
				while(line != ".\r\n");
			}
			return answer.ToString();
		}

		private string readLine()
		{
			StringBuilder line = new StringBuilder();
			int b;
			while((b = input.ReadByte()) != -1)
			{
				line.Append((char)b);
				if(b == '\n')
				{
					break;
				}
			}
			if(line.Length == 0)
			{
				throw new IOException("The POP3 server closed the connection");
			}
			return line.ToString();
		}
	}
}
