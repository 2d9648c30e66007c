/*
 * Runs one client's POP3 session as a relay. It greets the client and takes a USER line that
 * carries both the real server host and the login name. It then opens its own POP3 connection to
 * that host and passes the login, the password and each later command through, writing the
 * upstream replies back as ASCII. RETR is the exception: the message is first tested against the
 * shared Corpus, a spam verdict tags its Subject header, a spam or normal counter is bumped, and a
 * copy is saved under the history folder. Any exception sends -ERR, closes both sides and shows a
 * message box, and statistics are reloaded when the session ends.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using scpl;

namespace ElvaNor
{
	internal class POPProxyProcessor
	{
		TcpClient client;
		/// <summary>
		/// The Corpus the listener hands to every session; RETR uses its classifier and rewrites
		/// its stat table.
		/// </summary>
		Corpus corpus;
		Form form;

		/// <summary>
		/// POP session
		/// </summary>
		/// <param name="client">the connection to the client</param>
		/// <param name="corpus">corpus handler</param>
		/// <param name="form">the main form</param>
		public POPProxyProcessor(TcpClient client, ref Corpus corpus, Form form)
		{
			this.client = client;
			this.corpus=corpus;
			this.form=form;
		}

		/// <summary>
		/// decodes quoted-printable mails
		/// </summary>
		/// <param name="msg">Message to decode</param>
		/// <returns>decoded message or the same message</returns>
		public string decodeQuotedPrintable(string msg)
		{
			// Loops while either spelling of the ISO-8859-1 Q marker appears past index 1, so a
			// marker at index 0 or 1 does not enter the loop. Each pass strips both 15-character
			// markers; the empty catch swallows the exception Remove throws when IndexOf gives -1.
			// It then removes the first ?= and applies the replacements below across the whole
			// string, not only inside the encoded word.
			while(msg.IndexOf("=?iso-8859-1?Q?")>1 || msg.IndexOf("=?ISO-8859-1?Q?")>1)
			{
				try{msg=msg.Remove(msg.IndexOf("=?iso-8859-1?Q?"),15);}
				catch(Exception){}
				try{msg=msg.Remove(msg.IndexOf("=?ISO-8859-1?Q?"),15);}
				catch(Exception){}
				try
				{
				msg=msg.Remove(msg.IndexOf("?="),2);
				msg=msg.Replace("=F6","ö");
				msg=msg.Replace("=E4","ä");
				msg=msg.Replace("=E5","å");
				// Underscores anywhere in the message become spaces, the body included.
				msg=msg.Replace("_"," ");
				msg=msg.Replace("=D6","Ö");
				msg=msg.Replace("=C4","Ä");
				msg=msg.Replace("=C5","Å");
				}
				catch(Exception){}
			}
			return msg;
		}

		/// <summary>
		/// POP session
		/// </summary>
		public void Session()
		{
			NetworkStream netStream=null;
			StreamReader reader=null;
			byte[] responseMessage = null;
			// The upstream POP3 connection; it is opened only after the client has named the
			// server host.
			POP3 outPOP = new POP3();
			
			try
			{
				netStream = client.GetStream();
				reader = new StreamReader(client.GetStream());
				string serverResponse,line;
				// The greeting is sent before anything is read, because a POP3 client waits for it
				// before it sends USER.
				serverResponse = "+OK SPAM-Trap ready to do nothing\r\n";
				responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
				netStream.Write(responseMessage,0,responseMessage.Length);

				line=reader.ReadLine();
				// A client that starts with AUTH gets a fixed reply, and its next line is read as
				// the USER line instead.
				if(Regex.Match(line,"^AUTH").Success)
				{
					responseMessage = Encoding.ASCII.GetBytes("AUTH LOGIN PLAIN\r\n".ToCharArray());
					netStream.Write(responseMessage,0,responseMessage.Length);
					line=reader.ReadLine();
				}

				// ReadLine strips line endings, so IndexOf("\r\nUSER") gives -1 and Remove drops
				// the first five characters, the "USER " prefix. From "USER host:name" the rest is
				// "host:name": user takes what follows the first colon ("name") and line keeps
				// what precedes it ("host"). A line with no colon makes Substring throw, which
				// ends in the catch block.
				line=line.Remove(0,line.IndexOf("\r\nUSER")+6);
				string user=line.Remove(0,line.IndexOf(':')+1);
				line = line.Substring(0,line.IndexOf(':'));
				
				// Connects to the named host on port 110; a failure comes back as a returned
				// string starting with Error, not as an exception.
				serverResponse = outPOP.Open(line,110);

				if(Regex.Match(serverResponse, "^Error").Success)
				{
					responseMessage = Encoding.ASCII.GetBytes("-ERR server does not exist\r\n".ToCharArray());
					netStream.Write(responseMessage,0,responseMessage.Length);
					netStream.Close();
					reader.Close();
					client.Close();
				}
				else
				{

					// Only the login name goes upstream; on an -ERR reply the client is closed
					// first and then upstream is quit.
					serverResponse = outPOP.sendUser(user);
					if(serverResponse.IndexOf("-ERR") ==0)
					{
						responseMessage = Encoding.ASCII.GetBytes("-ERR wrong username\r\n".ToCharArray());
						netStream.Write(responseMessage,0,responseMessage.Length);
						netStream.Close();
						reader.Close();
						client.Close();
						outPOP.Quit();
					}
					else
					{
					// The upstream +OK reply is relayed unchanged.
					responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
					netStream.Write(responseMessage,0,responseMessage.Length);
					line=reader.ReadLine();
					// The same five-character cut as for USER: the text after "PASS " is sent as
					// the password.
					line=line.Remove(0,line.IndexOf("\r\nPASS")+6);
					serverResponse = outPOP.sendPass(line);
					
					if(Regex.Match(serverResponse, "^-ERR").Success)
					{
						responseMessage = Encoding.ASCII.GetBytes("-ERR wrong password\r\n".ToCharArray());
						netStream.Write(responseMessage,0,responseMessage.Length);
						netStream.Close();
						reader.Close();
						client.Close();
						outPOP.Quit();
					}
					else
					{
						responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
						netStream.Write(responseMessage,0,responseMessage.Length);

						// Each client line is handled in turn until QUIT, or the end of the
						// stream, sets breakLoop.
						bool breakLoop = false;
						while(breakLoop==false)
						{
							line=reader.ReadLine();
							if(line==null)
								line="QUIT"; // the client left without QUIT: the session ends as on QUIT
							// Splitting into at most three parts keeps the command, its first
							// argument and everything else apart. The command word is upper-cased,
							// so any letter case matches. A missing or non-numeric argument makes
							// indexing or Convert throw, which ends the session in the catch
							// block.
							string[] wordToRemember = line.Split(" ".ToCharArray(),3);
							switch(wordToRemember[0].ToUpper())
							{
								case "TOP":
									// TOP with one argument calls the one-parameter GetTop; with
									// two arguments it calls the two-parameter form.
									if(wordToRemember.Length<3)
									{
										serverResponse = outPOP.GetTop(Convert.ToInt32(wordToRemember[1]));
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);
									}
									else
									{
										serverResponse = outPOP.GetTop(Convert.ToInt32(wordToRemember[1]),Convert.ToInt32(wordToRemember[2]));
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);
									}
								break;
								case "STAT":
									serverResponse = outPOP.GetStat();
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);
								break;
								case "LIST":
									// No argument asks for the whole listing; one argument asks
									// for a single message number. UIDL below follows the same
									// rule.
									if(wordToRemember.Length<2)
									{
										serverResponse = outPOP.GetList();
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);
									}
									else
									{
										serverResponse = outPOP.GetList(Convert.ToInt32(wordToRemember[1]));
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);									
									}
								break;
								case "RETR":
									// The whole message is fetched upstream before anything is
									// sent to the client.
									serverResponse = outPOP.Retr(Convert.ToInt32(wordToRemember[1]));
                                    // Only part of the message goes to the classifier. For a
                                    // 10000-character reply, i=4000 and j=6000, so Remove keeps
                                    // the first 4000. For a 1500-character reply, the loop sets
                                    // i=1499 and j=1 and runs once, so only the last character is
                                    // dropped. At exactly 4000, j=0 and everything is kept.
                                    int i=4000;
                                    int j=serverResponse.Length-i;
                                    while(i>serverResponse.Length)
                                    {
                                        i = serverResponse.Length-1;
                                        j = 1;
                                    }
									// The cut text passes through decodeQuotedPrintable before
									// testing; only a result equal to "spam" takes the tagging
									// branch.
									line = corpus.bayesianTestEval(decodeQuotedPrintable(serverResponse.Remove(i,j))   );	
									if (line.Equals("spam"))
									{
										// The three spellings are searched separately because
										// IndexOf is case-sensitive, and a match at index 0 or 1
										// is not tagged. Inserting at k+8 puts the tag just after
										// the colon; for example, k=120 inserts at 128.
										int k = serverResponse.IndexOf("Subject:");
										if(k>1)
										{
											serverResponse = serverResponse.Insert(k+8," **[SPAM]** ");
										}
										k = serverResponse.IndexOf("subject:");
										if(k>1)
										{
											serverResponse = serverResponse.Insert(k+8," **[SPAM]** ");
										}						
										k = serverResponse.IndexOf("SUBJECT:");
										if(k>1)
										{
											serverResponse = serverResponse.Insert(k+8," **[SPAM]** ");
										}
										// The counter is read, incremented and written back.
										// Convert.ToInt32 turns a missing entry (null) into 0, so
										// the first spam makes it 1.
										Hashtable stat=corpus.getStat();
										stat["spam"] = Convert.ToInt32(stat["spam"]) + 1;
										corpus.writeStat(stat);
									}
									else
									{
										Hashtable stat=corpus.getStat();
										stat["normal"] = Convert.ToInt32(stat["normal"]) + 1;
										corpus.writeStat(stat);
									}
									
									// The client receives the possibly tagged message, including
									// the upstream status line.
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);

									// Drops the last j characters before saving, the same count
									// computed above: 0 at exactly 4000, 1 for shorter replies,
									// and length minus 4000 for longer ones.
									serverResponse = serverResponse.Remove(serverResponse.Length-j,j);
									POPMessage message = new POPMessage();
										// Subject, From, message ID and Date are joined into one
										// key. Within one run the same key gives the same file
										// name, and FileMode.Create then overwrites the earlier
										// file.
										string historyKey = message.GetSubject(serverResponse) + message.GetFrom(serverResponse)
											+ message.GetMessID(serverResponse) + message.GetDate(serverResponse);
									// The path is relative, so it resolves against the process's
									// current directory.
									FileStream fs = File.Open(@"corpus\history\" + Math.Abs(historyKey.GetHashCode()) + ".msg",FileMode.Create, FileAccess.Write); 
									// The first line, the upstream status line, is cut before
									// writing.
									serverResponse = serverResponse.Remove(0,serverResponse.IndexOf("\r\n")+2);
									StreamWriter sw = new StreamWriter(fs);
									sw.WriteLine(serverResponse);
									sw.Close();
									fs.Close();
								break;
								case "DELE":
									serverResponse = outPOP.Dele(Convert.ToInt32(wordToRemember[1]));
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);
								break;
								case "RSET":
									serverResponse = outPOP.Rset();
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);								
								break;
								// QUIT is relayed upstream and its reply sent; then the client
								// stream, reader and connection are closed and the loop ends.
								case "QUIT":
									serverResponse = outPOP.Quit();
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);
									netStream.Close();
									reader.Close();
									client.Close();
									breakLoop=true;
								break;
								case "UIDL":
									if(wordToRemember.Length<2)
									{
										serverResponse = outPOP.GetUidl();
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);
									}
									else
									{
										serverResponse = outPOP.GetUidl(Convert.ToInt32(wordToRemember[1]));
										responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
										netStream.Write(responseMessage,0,responseMessage.Length);
									}
								break;
								case "NOOP":
									serverResponse = outPOP.GetNoop();
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);
								break;
								default:
									// Any other command is forwarded verbatim with CRLF added
									// back, and the reply is relayed.
									serverResponse = outPOP.sendCommand(line + "\r\n");
									responseMessage = Encoding.ASCII.GetBytes(serverResponse.ToCharArray());
									netStream.Write(responseMessage,0,responseMessage.Length);
								break;
							}

						}
					}
				}
				}
			}
			catch (Exception e)
			{
				// Every failure in the session, network or parsing, lands here. The client gets
				// -ERR if its stream was opened, upstream is quit, each handle is closed, and the
				// message box appears on this session's thread.
				responseMessage = Encoding.ASCII.GetBytes("-ERR\r\n".ToCharArray());
				if(netStream!=null)
				{
					netStream.Write(responseMessage,0,responseMessage.Length);
					netStream.Close();
				}
				if(outPOP!=null)
				{
					outPOP.Quit();
				}
				
				if(reader!=null)
				{
					reader.Close();
				}
				if(client!=null)
				{
					client.Close();
				}
			
				MessageBox.Show(e.Message,"SPAM-Trap",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			// Runs after every session, normal or failed, so the corpus reloads the statistics
			// that RETR wrote.
			corpus.readStat();
		}
	}
}
