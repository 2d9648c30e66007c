using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ElvaNor.Tests
{
	public class ProxyTests : IDisposable
	{
		const string Spam = "Subject: cheap pills\r\nFrom: deals@shop.example\r\n\r\nBuy cheap pills and viagra now, casino winner money offer\r\n";
		const string Normal = "Subject: meeting notes\r\nFrom: anna@work.example\r\n\r\nThe project meeting moves to Tuesday, please bring the report\r\n";

		private readonly CorpusFolder folder = new CorpusFolder();
		private readonly TcpListener upstream = new TcpListener(IPAddress.Parse("127.0.0.2"), 110);
		private StreamReader reader;
		private NetworkStream stream;

		public void Dispose()
		{
			upstream.Stop();
			folder.Dispose();
		}

		// Plays the user's POP3 server for one session.
		private void serveUpstream(params string[] messages)
		{
			// Lets each test bind the same address and port right after the previous test stopped
			// its listener.
			upstream.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			upstream.Start();
			new Thread(() =>
			{
				using (TcpClient client = upstream.AcceptTcpClient())
				{
					StreamReader input = new StreamReader(client.GetStream());
					StreamWriter output = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
					output.WriteLine("+OK upstream ready");
					string line;
					while ((line = input.ReadLine()) != null)
					{
						string[] command = line.Split(' ');
						if (command[0] == "PASS")
							output.WriteLine(command[1] == "secret" ? "+OK logged in" : "-ERR authentication failed");
						else if (command[0] == "STAT")
							output.WriteLine("+OK " + messages.Length + " 300");
						else if (command[0] == "RETR")
							output.Write("+OK message follows\r\n" + messages[int.Parse(command[1]) - 1] + ".\r\n");
						else
							output.WriteLine("+OK");
						// After answering QUIT the thread ends and the using block closes the
						// connection.
						if (command[0] == "QUIT")
							return;
					}
				}
			}) { IsBackground = true }.Start();
		}

		// Connects as a mail client to a proxy started as the program starts it.
		private string connect()
		{
			Corpus corpus = new Corpus();
			corpus.updateSpam(Spam);
			corpus.updateNormal(Normal);
			corpus.update();
			// Port 0 takes any free port, unlike the fixed port 110 the program uses.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// A null form runs the proxy with no window.
			new Thread(new POPProxy(listener, ref corpus, null).Listen) { IsBackground = true }.Start();
			TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			stream = client.GetStream();
			reader = new StreamReader(stream, Encoding.ASCII);
			return reader.ReadLine();
		}

		private void write(string command)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
		}

		private string send(string command, bool multiLine = false)
		{
			write(command);
			// ReadLine drops the CRLF, so it is added back; a multi-line answer is read until it
			// ends in the terminating "\r\n.\r\n".
			string answer = reader.ReadLine() + "\r\n";
			while (multiLine && !answer.EndsWith("\r\n.\r\n"))
				answer += reader.ReadLine() + "\r\n";
			return answer;
		}

		[Fact]
		public void RetrievedMailIsClassifiedMarkedCountedAndKept()
		{
			serveUpstream("Subject: cheap viagra\r\n\r\nCheap pills, casino money offer now\r\n", Normal);
			Assert.StartsWith("+OK", connect());
			// The part before the colon names the upstream server to reach.
			Assert.Equal("+OK\r\n", send("USER 127.0.0.2:alice"));
			Assert.Equal("+OK logged in\r\n", send("PASS secret"));
			Assert.Equal("+OK 2 300\r\n", send("STAT"));
			// The first message is marked spam in its subject; the second passes unchanged.
			Assert.Equal("+OK message follows\r\nSubject: **[SPAM]**  cheap viagra\r\n\r\nCheap pills, casino money offer now\r\n.\r\n", send("RETR 1", true));
			Assert.Equal("+OK message follows\r\n" + Normal + ".\r\n", send("RETR 2", true));
			Assert.Equal("+OK\r\n", send("QUIT"));

			string stat = CorpusFolder.Read("stat", "db");
			// Both counters start at zero in a new folder, so one message of each kind gives 1.
			Assert.Contains("spam 1", stat);
			Assert.Contains("normal 1", stat);
			string[] history = Directory.GetFiles(Path.Combine("corpus", "history"), "*.msg");
			// Both retrieved messages are saved to history.
			Assert.Equal(2, history.Length);
			Assert.Contains(history, f => File.ReadAllText(f).Contains("casino money offer now\r\n"));
		}

		[Fact(Timeout = 30000)]
		public async Task AnEmptyStatFileCountsFromZero()
		{
			// An empty stat file, unlike the shipped one with four zero lines.
			File.WriteAllText(Path.Combine("corpus", "stat", "db"), "");
			serveUpstream(Normal);
			// The session runs aside, so that an error box fails the test by its timeout.
			await Task.Run(() =>
			{
				connect();
				send("USER 127.0.0.2:alice");
				send("PASS secret");
				Assert.Equal("+OK message follows\r\n" + Normal + ".\r\n", send("RETR 1", true));
				send("QUIT");
			});
			// Lines are sorted because the test does not depend on their order in the file.
			Assert.Equal(new[] { "normal 1", "renormal 1", "respam 1" }, File.ReadAllLines(Path.Combine("corpus", "stat", "db")).OrderBy(l => l));
		}

		[Fact]
		public void WrongPasswordAndUnknownServerAreRefused()
		{
			serveUpstream(Normal);
			connect();
			send("USER 127.0.0.2:alice");
			write("PASS wrong");
			// ReadToEnd returns only once the proxy closes the connection, so this proves the
			// session ends right after the error line.
			Assert.Equal("-ERR wrong password\r\n", reader.ReadToEnd());

			connect();
			// Nothing listens on 127.0.0.3.
			write("USER 127.0.0.3:alice");
			Assert.Equal("-ERR server does not exist\r\n", reader.ReadToEnd());
		}
	}
}
