using System;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ElvaNor
{
	/// <summary>
	/// POP proxy TCP handler
	/// </summary>
    public class POPProxy
    {
		/// <summary>
		/// Only this listener is ever started; each accepted connection is served on its own
		/// thread.
		/// </summary>
		private TcpListener listener;
		private Corpus corpus;
		private Form form;

		/// <summary>
		/// The POP proxy
		/// </summary>
		/// <param name="tcplistener">The listener for incoming client connections</param>
		public POPProxy(TcpListener tcplistener, ref Corpus corpus, Form form)
		{
			listener=tcplistener;
			this.corpus=corpus;
			this.form=form;
		}

		/// <summary>
		/// Listener for incomming connections
		/// </summary>
		public void Listen()
		{
            POPProxyProcessor pop3=null;
            TcpClient client=null;
            Thread thread=null;
            
			try
			{
			    // If the port cannot be bound, Start throws before the loop and the outer handler
			    // reports it.
			    listener.Start();
			    while(true) 
			    {
				    try
				    {
					    // Reset so that the handler below closes only a client accepted in this
					    // pass.
					    client=null;
					    client=listener.AcceptTcpClient();
					    pop3 = new POPProxyProcessor(client, ref corpus, form);
					    thread = new Thread(new ThreadStart(pop3.Session));
					    thread.Name = "SPAM-Trap POP3 Session handler";
					    // Background threads let the process exit while sessions are still open.
					    thread.IsBackground = true;
					    thread.Start();
				    }
				    catch(Exception e)
				    {
					    Console.WriteLine("An TCP Exception has occurred!" + e.ToString());
					    // Only the connection that failed to get a session is closed; the listener goes on.
					    if(client!=null)
						    client.Close();
				    }
			    }
            }
			catch(Exception)
			{
				// Mono aborts this background thread when the program ends; that is no port conflict.
				if((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) == 0)
				MessageBox.Show("Some other program are listening on port 110, shut it down and restart SPAM-Trap", "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
    }
}
