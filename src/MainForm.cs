/*
 * Main shows a splash, loads the corpus, builds this window and starts a background POP3 proxy
 * thread on loopback port 110 that shares the same corpus and window, then runs the message loop.
 * The window reads its counters from the corpus statistics and lists the subjects of the saved
 * history files. The history array and the list box are filled from the same file list in the same
 * order, so a selected index names its file. The Spam and Normal buttons retrain the corpus from
 * the selected file, save it and refresh the counters.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using scpl;

namespace ElvaNor
{
	/// <summary>
	/// The main window: statistics, the message history for training and the word database
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private Corpus corpus;
		private topten words;
		/// <summary>
		/// File paths in list box order; readHistory refills both together, so
		/// listBox1.SelectedIndex indexes this array.
		/// </summary>
		private string[] history;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm(ref Corpus corpus)
		{
			InitializeComponent();
			this.corpus=corpus;
			// The word database form is built once and shown again on each button3 click.
			words = new topten(ref corpus);
			showStat();
			readHistory();
		}

		/// <summary>
		/// Shows the splash while the corpus loads, starts the proxy on port 110 and runs the main window
		/// </summary>
		[STAThread]
		static void Main()
		{
			Splash splash = new Splash();
			splash.Show();
			// Lets the splash paint before the Corpus constructor runs on this same thread.
			Application.DoEvents();
			splash.Refresh();
			Corpus corpus = new Corpus();
			MainForm form = new MainForm(ref corpus);
			// The proxy gets the very corpus and form the window uses; IsBackground keeps the
			// thread from holding the process open after the window closes.
			Thread thread = new Thread(new ThreadStart(new POPProxy(new TcpListener(IPAddress.Loopback, 110), ref corpus, form).Listen));
			thread.Name = "SPAM-Trap POP3 listener";
			thread.IsBackground = true;
			thread.Start();
			splash.Close();
			Application.Run(form);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Marked as spam:";
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(160, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(144, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "Passed as normal:";
			// 
			// label4
			// 
			this.label4.ForeColor = System.Drawing.Color.Green;
			this.label4.Location = new System.Drawing.Point(160, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 3;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(144, 23);
			this.label5.TabIndex = 4;
			this.label5.Text = "Re-marked normal:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(160, 64);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 23);
			this.label6.TabIndex = 5;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(16, 88);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(144, 23);
			this.label7.TabIndex = 6;
			this.label7.Text = "Re-marked spam:";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(160, 88);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(80, 23);
			this.label8.TabIndex = 7;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(16, 120);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(144, 16);
			this.label9.TabIndex = 8;
			this.label9.Text = "History:";
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(16, 140);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(368, 124);
			this.listBox1.TabIndex = 9;
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.White;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Location = new System.Drawing.Point(16, 276);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 24);
			this.button1.TabIndex = 10;
			this.button1.Text = "Spam";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.BackColor = System.Drawing.Color.White;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button2.Location = new System.Drawing.Point(96, 276);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 24);
			this.button2.TabIndex = 11;
			this.button2.Text = "Normal";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.BackColor = System.Drawing.Color.White;
			this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button3.Location = new System.Drawing.Point(264, 276);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(120, 24);
			this.button3.TabIndex = 12;
			this.button3.Text = "Word database";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(400, 316);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SPAM-Trap";
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Shows the counters; the proxy threads change them
		/// </summary>
		private void showStat()
		{
			Hashtable stat = corpus.getStat();
			// Convert.ToString turns a missing key's null into an empty label.
			label2.Text = Convert.ToString(stat["spam"]);
			label4.Text = Convert.ToString(stat["normal"]);
			label6.Text = Convert.ToString(stat["respam"]);
			label8.Text = Convert.ToString(stat["renormal"]);
		}

		/// <summary>
		/// Lists the retrieved messages by their subject
		/// </summary>
		private void readHistory()
		{
			// The path is relative, so the working directory must hold the corpus folder.
			history = Directory.GetFiles(Path.Combine("corpus", "history"), "*.msg");
			POPMessage message = new POPMessage();
			listBox1.Items.Clear();
			foreach(string file in history)
			{
				listBox1.Items.Add(message.GetSubject(readMessage(file)));
			}
		}

		private string readMessage(string file)
		{
			StreamReader sr = new StreamReader(file);
			string msg = sr.ReadToEnd();
			sr.Close();
			return msg;
		}

		/// <summary>
		/// The ten most used words of a corpus
		/// </summary>
		private string topTen(Hashtable table)
		{
			string[] keys = new string[table.Count];
			double[] counts = new double[table.Count];
			table.Keys.CopyTo(keys, 0);
			table.Values.CopyTo(counts, 0);
			// Sorts counts ascending and moves keys alongside; reversing keys gives descending
			// order, e.g. {a:1, b:3, c:2} becomes keys a c b, then b c a. Equal counts have no
			// fixed order.
			Array.Sort(counts, keys);
			Array.Reverse(keys);
			// Fewer than ten words join them all; an empty table gives an empty string.
			return String.Join(" ", keys, 0, Math.Min(10, keys.Length));
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// Rereads on every activation to pick up counters and history files the proxy thread
			// wrote meanwhile.
			showStat();
			readHistory();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected.
			if(listBox1.SelectedIndex >= 0)
			{
				corpus.updateSpam(readMessage(history[listBox1.SelectedIndex]));
				// update follows training so the change reaches the corpus files, which the tests
				// read back.
				corpus.update();
				showStat();
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			if(listBox1.SelectedIndex >= 0)
			{
				corpus.updateNormal(readMessage(history[listBox1.SelectedIndex]));
				corpus.update();
				showStat();
			}
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			words.label14.Text = topTen(corpus.getNormal().getHashtable());
			words.label15.Text = topTen(corpus.getSpam().getHashtable());
			words.Show();
			words.Activate();
		}
	}
}
