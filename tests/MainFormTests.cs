/*
 * Each test builds a fresh corpus folder as working directory, constructs MainForm on it and
 * inspects its controls by their designer names. The tests check the counters read from the stat
 * file, that training from the history list writes the word files, raises a counter and flips a
 * later verdict, and that the word database shows each side's ten most used words and judges
 * single words.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ElvaNor.Tests
{
	public class MainFormTests
	{
		private static Control find(Form form, string name)
		{
			// Searches nested controls; Single fails the test unless exactly one matches.
			return form.Controls.Find(name, true).Single();
		}

		private static void click(Form form, string text)
		{
			// PerformClick acts only on a selectable button, so tests show the form first.
			form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
		}

		[Fact]
		public void ShowsTheCountersOfTheStatFile()
		{
			using (new CorpusFolder("spam 3\nnormal 5\nrespam 1\nrenormal 2\n"))
			{
				Corpus corpus = new Corpus();
				using (MainForm form = new MainForm(ref corpus))
					Assert.Equal(new[] { "3", "5", "1", "2" }, new[] { "label2", "label4", "label6", "label8" }.Select(l => find(form, l).Text));
			}
		}

		[Fact]
		public void TrainingFromTheHistoryChangesTheVerdict()
		{
			using (new CorpusFolder(normal: "team 2\nfriday 1\nproject 1\nreport 1\nmeeting 1\n"))
			{
				const string offer = "Subject: casino offer\r\n\r\nWin casino money now, cheap pills and viagra for the winner\r\n";
				File.WriteAllText(Path.Combine("corpus", "history", "1.msg"), offer);
				File.WriteAllText(Path.Combine("corpus", "history", "2.msg"), "Subject: lunch\r\n\r\nLunch with the team on Friday at noon\r\n");
				Corpus corpus = new Corpus();
				const string similar = "Subject: winner\r\n\r\nCheap viagra and casino money for you\r\n";
				// With spam words still empty, the similar message is judged normal before
				// training.
				Assert.Equal("normal", corpus.bayesianTestEval(similar));

				using (MainForm form = new MainForm(ref corpus))
				{
					form.Show();
					ListBox history = (ListBox)find(form, "listBox1");
					// Selected by subject text, since the history file order is not fixed.
					history.SelectedIndex = history.Items.IndexOf("casino offer");
					click(form, "Spam");
					Assert.Contains("viagra 1", CorpusFolder.Read("spam", "db"));
					// label8 shows the "renormal" counter, which the Spam click raises from 0 to
					// 1.
					Assert.Equal("1", find(form, "label8").Text);
					Assert.Equal("spam", corpus.bayesianTestEval(similar));

					history.SelectedIndex = history.Items.IndexOf("lunch");
					click(form, "Normal");
					Assert.Contains("noon 1", CorpusFolder.Read("normal", "db"));
					Assert.Equal("1", find(form, "label6").Text);
				}
			}
		}

		[Fact]
		public void WordDatabaseListsTheMostUsedWordsAndJudgesAWord()
		{
			// Words normalb through normalm with counts 1 through 12 (n=1 gives 'b', n=12 gives
			// 'm'); the top ten are normalm down to normald, so normalb and normalc drop out.
			string normal = string.Concat(Enumerable.Range(1, 12).Select(n => "normal" + (char)('a' + n) + " " + n + "\n"));
			using (new CorpusFolder(normal: normal, spam: "viagra 4\ncasino 2\nwinner 1\n"))
			{
				Corpus corpus = new Corpus();
				using (MainForm form = new MainForm(ref corpus))
				{
					form.Show();
					click(form, "Word database");
					// The word database is a separate top-level form, found among the open forms.
					topten words = Application.OpenForms.OfType<topten>().Single();
					Assert.Equal("normalm normall normalk normalj normali normalh normalg normalf normale normald", words.label14.Text);
					Assert.Equal("viagra casino winner", words.label15.Text);

					// Mixed case is expected to match the lowercase word normalk.
					words.searchWord("NormalK");
					Assert.Equal("This word is more likley to be 'Normal'", words.label10.Text);
					words.searchWord("casino");
					Assert.Equal("This word is more likley to be 'Spam'", words.label10.Text);
					words.searchWord("lunch");
					Assert.Equal("The word is unknown", words.label10.Text);
					// The word form lies outside the using block, so the test disposes it itself.
					words.Dispose();
				}
			}
		}
	}
}
