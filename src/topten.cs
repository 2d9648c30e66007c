/*
 * Shows a small window where a word typed in the box is looked up in the shared Corpus's normal
 * and spam filters, and the verdict is written to label10. Pressing Enter or clicking Search runs
 * the lookup and clears the box; closing the window only hides it, so the same instance can be
 * shown again.
 */
using System;
using System.Windows.Forms;
using System.Resources;

namespace ElvaNor
{
	/// <summary>
	/// Displays the ten most used words
	/// </summary>
	public class topten : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label label15;
		public System.Windows.Forms.Label label14;
		public System.Windows.Forms.Label label10;
		private System.Windows.Forms.Button button1;
		public System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private Corpus corpus;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public topten(ref Corpus corpus)
		{
			InitializeComponent();
			this.corpus=corpus;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(topten));
			this.label15 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label15
			// 
			this.label15.BackColor = System.Drawing.Color.White;
			this.label15.ForeColor = System.Drawing.Color.Red;
			this.label15.Location = new System.Drawing.Point(112, 40);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(224, 23);
			this.label15.TabIndex = 30;
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.White;
			this.label14.ForeColor = System.Drawing.Color.Green;
			this.label14.Location = new System.Drawing.Point(112, 16);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(216, 23);
			this.label14.TabIndex = 29;
			// 
			// label10
			// 
			this.label10.BackColor = System.Drawing.Color.White;
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label10.Location = new System.Drawing.Point(16, 96);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(320, 24);
			this.label10.TabIndex = 28;
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.White;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Location = new System.Drawing.Point(264, 64);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 24);
			this.button1.TabIndex = 27;
			this.button1.Text = "Search";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.White;
			this.textBox1.Location = new System.Drawing.Point(112, 64);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(144, 22);
			this.textBox1.TabIndex = 26;
			this.textBox1.Text = "";
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.White;
			this.label7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label7.Location = new System.Drawing.Point(16, 72);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(104, 16);
			this.label7.TabIndex = 25;
			this.label7.Text = "Lookup word:";
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.White;
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label8.ForeColor = System.Drawing.Color.Red;
			this.label8.Location = new System.Drawing.Point(16, 40);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(96, 23);
			this.label8.TabIndex = 24;
			this.label8.Text = "Spam words:";
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.White;
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label9.ForeColor = System.Drawing.Color.Green;
			this.label9.Location = new System.Drawing.Point(16, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(96, 23);
			this.label9.TabIndex = 23;
			this.label9.Text = "Normal words:";
			// 
			// topten
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(360, 156);
			this.Controls.Add(this.label15);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label9);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "topten";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SPAM-Trap word database";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.topten_Closing);
			this.ResumeLayout(false);

		}

		public void searchWord(String word)
		{
			label10.Text = "";
			Filter normal = corpus.getNormal();
			Filter spam = corpus.getSpam();
			double normalProbability = normal.getProbability(word.ToLower());
			double spamProbability = spam.getProbability(word.ToLower());

			// Both filters were queried with the lower-cased word; each nonzero value goes through
			// Exp, and both are compared through Exp again. Example: normal -2 and spam 0 give
			// normal e^-2≈0.135, and Exp(0.135)≈1.14 beats Exp(0)=1, so the verdict is Normal. Two
			// zeros compare equal, skip the Normal branch and reach the unknown case.
			if(normalProbability!=0 || spamProbability!=0)
			{
				if(spamProbability==0)
				{
					normalProbability = Math.Exp(normalProbability);
				}
				else if(normalProbability == 0)
				{
					spamProbability = Math.Exp(spamProbability);
				}
				else
				{
					spamProbability = Math.Exp(spamProbability);
					normalProbability = Math.Exp(normalProbability);
				}
			}
			if(Math.Exp(normalProbability) > Math.Exp(spamProbability))
			{
				label10.Text = label10.Text + "This word is more likley to be 'Normal'";
				return;
			}
			if(normalProbability == 0 && spamProbability == 0)
			{
				label10.Text = "The word is unknown";
				return;
			}
			label10.Text = label10.Text + "This word is more likley to be 'Spam'";
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			searchWord(textBox1.Text);
			textBox1.Text="";
			textBox1.Focus();
		}

		private void textBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Enter)
			{
				searchWord(textBox1.Text);
				textBox1.Text="";
				textBox1.Focus();
			}
		}

		private void topten_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps the form and its controls alive for reuse.
			e.Cancel=true;
			this.Hide();
		}
	}
}
