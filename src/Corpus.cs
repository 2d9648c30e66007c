using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ElvaNor
{
	/// <summary>
	/// Corpus used for training of the filter.
	/// </summary>
	public class Corpus
	{
		private Filter normal;
		private Filter spam;

		public Hashtable weighted; // Hashtable with the weighted corpus

		private double filtertotal;

		private Hashtable stat;

		/// <summary>
		/// Constructor, it initializes with the update() method.
		/// </summary>
		public Corpus()
		{
			update();
		}

		/// <summary>
		/// Updates the corpus.
		/// This method recalculates the corpus and updates it. This method is always being called first by the constructor.
		/// </summary>
		public void update() // Read and calculate spam- and non-spamcorpus everytime this object is created
		{
			// Both filters are reloaded from disk, so counts written by updateNormal or updateSpam
			// take effect only after update is called again.
			normal = new Filter("corpus\\normal\\db");
			spam = new Filter("corpus\\spam\\db");
			// The sum of unique words in both corpora is the denominator for the class priors and
			// for the floor given to unknown words in bayesianTestEval; with two empty files it is
			// zero.
			filtertotal = normal.getNrOfUniqueWords() + spam.getNrOfUniqueWords();

			// readStat must run before any re-classification, since updateNormal and updateSpam
			// raise stat["respam"] and stat["renormal"]; a missing key counts from 0.
			readStat();
			weightCorpus();
		}

		/// <summary>
		/// Gets the stats.
		/// This method returns the stats coded in a hashtable.
		/// </summary>
		public Hashtable getStat()// Return the stat
		{
			return stat;
		}

		/// <summary>
		/// Reads the stats.
		/// This method read the stats from file corpus\\stat\\db.
		/// </summary>
		public void readStat()
		{
			// Initialize
			stat = new Hashtable();

			try
			{
				// OpenOrCreate makes an empty stat file on first run, leaving stat empty rather
				// than throwing.
				FileStream aFile = File.Open("corpus\\stat\\db",System.IO.FileMode.OpenOrCreate,System.IO.FileAccess.ReadWrite,System.IO.FileShare.Read);
				StreamReader sr = new StreamReader(aFile); 
				while(sr.Peek() > -1) 
				{
					try 
					{
						string txt = sr.ReadLine();
						string[] words;
						words = txt.Split(' ');
						// Keys are lower-cased and only the first line for a key is kept, so a
						// duplicate line later in the file is ignored.
						if (!stat.ContainsKey(words[0].ToLower()))
							stat.Add(words[0].ToLower(), int.Parse(words[1]));
					} 
					catch (System.Exception e) { MessageBox.Show("Something has while reading the file corpus\\stat\\db: " + e.Message, "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error);	}
				}
				aFile.Close();
				return;
			}
			catch(System.Exception e) 
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Writes the stats.
		/// This method takes the stats hashtable as indata and writes to file corpus\\stat\\db.
		/// </summary>
		/// <param name="stat">Hashtable with stats.</param>
		public void writeStat(Hashtable stat)
		{
			try
			{
				FileStream aFile = File.Open("corpus\\stat\\db",System.IO.FileMode.Create);
				StreamWriter sw = new StreamWriter(aFile); 
				// This writes the field this.stat, not the parameter, so the two must be the same
				// table for a change to be saved; getStat returns that same field.
				IDictionaryEnumerator enumer1 = this.stat.GetEnumerator();
				while (enumer1.MoveNext())
				{
					sw.WriteLine(enumer1.Key + " " + enumer1.Value);
				}
				sw.Close(); // Close file, no more is written. 
				aFile.Close(); // Close file, if the file is open it can't be updated.
			}
			catch(System.Exception e) 
			{
				MessageBox.Show("Something has while writing to the file corpus\\stat\\db: " + e.Message, "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
        /// Gets the non-spam corpus.
        /// </summary>
		public Filter getNormal()
		{
			return normal;
		}
		/// <summary>
        /// Gets the spam corpus.
        /// </summary>
		public Filter getSpam()
		{
			return spam;
		}

		/// <summary>
		/// Calculates the weights for the filter.
		/// </summary>
		public void weightCorpus() // Weight corpus and store in Hashtable weighted
		{

			// The getHashtable results are the live tables of the filters, not copies, so
			// updateNormal and updateSpam change them in place.
			Hashtable normalHashtable = normal.getHashtable();
			Hashtable spamHashtable = spam.getHashtable();

			IDictionaryEnumerator enumer1 = normalHashtable.GetEnumerator();
			IDictionaryEnumerator enumer2 = spamHashtable.GetEnumerator();

			weighted = new Hashtable();

			double normalCount = 0;
			double spamCount = 0;
			double spamShare = 0;
			double normalShare = 0;
			
			// Words present in both corpora are weighted together in this loop; words only in the
			// normal corpus are handled in the else branch, and words only in the spam corpus in
			// the second loop.
			while (enumer1.MoveNext())
			{

				if (spamHashtable.ContainsKey(enumer1.Key))
				{

					if (normalHashtable.ContainsKey(enumer1.Key))
					{
						// Normal counts are doubled, so a word must appear twice as often in
						// normal mail to weigh the same as in spam.
						normalCount = (double)normalHashtable[enumer1.Key] * 2;
					}
					else
					{
						normalCount = 0;
					}

					if (spamHashtable.ContainsKey(enumer1.Key))
					{
						spamCount = (double)spamHashtable[enumer1.Key];
					}
					else
					{
						spamCount = 0;
					}

					// Words with a combined weighted count under 5 are left out of weighted and
					// later get the lowestProb floor.
					if (normalCount + spamCount >= 5)
					{
						// The count is divided by the number of unique words, not the total number
						// of words, and capped at 1. For example, 30 spam occurrences over 1000
						// unique words gives 0.03.
						spamShare = spamCount / spam.getNrOfUniqueWords();
						if (spamShare > 1)
						{
							spamShare = 1;
						}

						normalShare = normalCount / normal.getNrOfUniqueWords();
						if (normalShare > 1)
						{
							normalShare = 1;
						}
						
						// This is the log10 of the spam share. With spamShare 0.03 and normalShare 0.01 it
						// gives log10(0.75), about -0.125.
						double weightedWord = Math.Log10(spamShare / (spamShare + normalShare));

						try
						{
							if (!weighted.ContainsKey(enumer1.Key))
								weighted.Add(enumer1.Key, weightedWord);
						}
						catch (Exception e)
						{
							Console.WriteLine(e.Message);
						}
					}
				}
				else
				{
					// For a word found only in normal mail, the weight is the log10 of count over
					// unique normal words, and only when the count is at least 5.
					if ((double)normalHashtable[enumer1.Key] >= 5 && !weighted.ContainsKey(enumer1.Key))
					{
						double weightedWord = Math.Log10((double)normalHashtable[enumer1.Key] / normal.getNrOfUniqueWords());
						weighted.Add(enumer1.Key, weightedWord);
					}
				}

			}

			while (enumer2.MoveNext())
			{

				if (!normalHashtable.ContainsKey(enumer2.Key) && (double)spamHashtable[enumer2.Key] >= 5 && !weighted.ContainsKey(enumer2.Key))
				{
					double weightedWord = Math.Log10((double)spamHashtable[enumer2.Key] / spam.getNrOfUniqueWords());
					weighted.Add(enumer2.Key, weightedWord);
				}
			}

		}

		private string decodeQuotedPrintable(string msg)
		{
			// The loop runs while a marker is found anywhere in the message, the very start
			// included.
			while (msg.IndexOf("=?iso-8859-1?Q?") > -1 || msg.IndexOf("=?ISO-8859-1?Q?") > -1)
			{
				try
				{
					// IndexOf returns -1 when only the other case of the marker is present; Remove
					// then throws, and the empty catch skips that step.
					msg = msg.Remove(msg.IndexOf("=?iso-8859-1?Q?"),15);
				}
				catch(Exception) {}

				try
				{
					msg = msg.Remove(msg.IndexOf("=?ISO-8859-1?Q?"),15);
				}
				catch(Exception) {}

				try
				{
					// Each pass removes one marker and the first "?=" after it. The character
					// replacements apply to the whole message, not only the encoded word.
					msg = msg.Remove(msg.IndexOf("?="),2);
					msg = msg.Replace("=F6","ö");
					msg = msg.Replace("=E4","ä");
					msg = msg.Replace("=E5","å");
					msg = msg.Replace("_"," ");

					msg = msg.Replace("=D6","Ö");
					msg = msg.Replace("=C4","Ä");
					msg = msg.Replace("=C5","Å");
				} catch(Exception) {}
			}

			return msg;
		}

		/// <summary>
		/// Takes the message as indata and updates the non-spam corpus.
		/// </summary>
		/// <param name="msg">Message</param>
		public void updateNormal(string msg)
		{

			try
			{

			msg = decodeQuotedPrintable(msg);
			string word;

			Hashtable stat = getStat();
			// Marking a message as normal raises the "respam" counter.
			stat["respam"] = Convert.ToInt32(stat["respam"])+1;
			writeStat(stat);

			Hashtable normalHashtable = normal.getHashtable();

			Regex rx = new Regex("[A-Za-z][A-Za-z_$-']+"); // Match explained: A word starting with a letter followed by letters, underscore and the characters from $ to '
			foreach(Match m in rx.Matches(msg))
			{        
				word = m.Value.ToLower();

				if (!normalHashtable.ContainsKey(word))
				{
					normalHashtable.Add(word,1.0);
				}
				else
				{    
					normalHashtable[word] = (double)normalHashtable[word]+1;
				}
			}

			// FileMode.Create truncates the file and rewrites the whole table, so the file always
			// matches the in-memory counts.
			FileStream aFile = File.Open("corpus\\normal\\db",System.IO.FileMode.Create);
			StreamWriter sw = new StreamWriter(aFile); 
			IDictionaryEnumerator enumer1 = normalHashtable.GetEnumerator();
			while (enumer1.MoveNext())
			{
				sw.WriteLine(enumer1.Key + " " + enumer1.Value);
			}
			sw.Close(); // Close file, no more is written. 
			aFile.Close(); // Close file, if the file is open it can't be updated.

			}
			catch(System.Exception e)
			{
				MessageBox.Show("Something went wrong while updating the file corpus\\normal\\db" + e.Message, "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Takes the message as indata and updates the spam corpus.
		/// </summary>
		/// <param name="msg">Message</param>
		public void updateSpam(string msg)
		{
			try
			{
				msg = decodeQuotedPrintable(msg);
				string word;

				Hashtable stat = getStat();
				// Marking a message as spam raises the "renormal" counter.
				stat["renormal"] = Convert.ToInt32(stat["renormal"])+1;
				writeStat(stat);

				Hashtable spamHashtable = spam.getHashtable();

				Regex rx = new Regex("[A-Za-z][A-Za-z_$-']+"); // Match explained: A word starting with a letter followed by letters, underscore and the characters from $ to '
				foreach(Match m in rx.Matches(msg))
				{        
					word = m.Value.ToLower();

					if (!spamHashtable.ContainsKey(word))
					{
						spamHashtable.Add(word,1.0);
					}
					else
					{    
						spamHashtable[word] = (double)spamHashtable[word]+1;
					}
				}

				FileStream aFile = File.Open("corpus\\spam\\db",System.IO.FileMode.Create);
				StreamWriter sw = new StreamWriter(aFile); 
				IDictionaryEnumerator enumer1 = spamHashtable.GetEnumerator();
				while (enumer1.MoveNext())
				{
					sw.WriteLine(enumer1.Key + " " + enumer1.Value);
				}
				sw.Close(); // Close file, no more is written. 
				aFile.Close(); // Close file, if the file is open it can't be updated.

			}
			catch(System.Exception e)
			{
				MessageBox.Show("Something went wrong while updating the file corpus\\spam\\db" + e.Message, "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Makes the evaluation of the message.
		/// This method takes the message as indata and evaluates it.
		/// This method returns the string "spam" or "normal".
		/// </summary>
		/// <param name="body">Message/E-mail.</param>
		public string bayesianTestEval(string body)
		{
	
			bool t = true;
			while (t)
				try
				{
					// Each pass removes one HTML comment. When no "<!--" is left, start is -1 and
					// IndexOf throws, which ends the loop. An unclosed comment ends it through end
					// < 0.
					int start = body.IndexOf("<!--");
					int end = body.IndexOf("-->", start);
					if (end < 0)
						t = false;
					else
						body = body.Remove(start, end + 3 - start);
				} 
				catch(Exception) 
				{
					t = false;
				}


			Hashtable wordscount = new Hashtable();
			Hashtable wordsprobability = new Hashtable();


			// Words absent from a corpus get this floor. With 1000 unique words in total it is
			// log10(1/10000), which is -4.
			double lowestProb = Math.Log10(1.0 / (10.0 * filtertotal));

			String word = "";
			Regex rx = new Regex("[A-Za-z][A-Za-z_$-']+");
			foreach(Match m in rx.Matches(body))
			{        
				word = m.Value.ToLower();

				try 
				{
					if (weighted.ContainsKey(word))
					{

						if (!wordsprobability.ContainsKey(word))
						{
							wordsprobability.Add(word, (double)weighted[word]);
							wordscount.Add(word, 1.0);
						}
						else
							wordscount[word] = (double)wordscount[word] + 1;
					}
					else if (!wordsprobability.ContainsKey(word))
					{
						wordsprobability.Add(word, lowestProb);
						wordscount.Add(word, 1.0);

					}
					else
						wordscount[word] = (double)wordscount[word] + 1;
				} 
				catch (Exception e) { Console.WriteLine(e.Message); }

			}

			double spamprob = 0.0;
			double hamprob = 0.0;
			double log2 = Math.Log10( 2.0 );
			double s = -log2;

			double prob;
			Hashtable stat = new Hashtable();
			Hashtable probabilities = new Hashtable();
			Hashtable invprobabilities = new Hashtable();
			Hashtable allprobabilities = new Hashtable();
			Hashtable spamprobabilities = new Hashtable();

			// The class priors start as the log10 of each corpus's share of all unique words.
			stat["normal"] = Math.Log10(normal.getNrOfUniqueWords()/filtertotal);
			stat["spam"] = Math.Log10(spam.getNrOfUniqueWords()/filtertotal);

			foreach(string key in wordscount.Keys)
			{        
									word = key;
									allprobabilities[word] = (double)0;
									invprobabilities[word] = (double)0;

									spamprobabilities[word] = 0.0;
									
									// prob ends as the larger of the two per-word log
									// probabilities.
									prob = -10000;

									hamprob = normal.getProbability(word);
									if (hamprob == 0)
										hamprob = lowestProb;
									
									if (prob < hamprob)
										prob = hamprob;

									// Per-word log probabilities are summed once for each
									// word, weighted by its count from the first loop.
									stat["normal"] = (double)stat["normal"] + (hamprob * (double)wordscount[word]);
									// Math.Exp is the natural exponential, while these values are
									// log10, so the sums are not the original probabilities.
									allprobabilities[word] = (double)allprobabilities[word] + Math.Exp(hamprob);
									invprobabilities[word] = (double)invprobabilities[word] + Math.Exp(hamprob);


									spamprob = spam.getProbability(word);
									if (spamprob == 0)
										spamprob = lowestProb;
									
									if (prob < spamprob)
										prob = spamprob;

									stat["spam"]= (double)stat["spam"] + (spamprob * (double)wordscount[word]);
									allprobabilities[word] = (double)allprobabilities[word] + Math.Exp(spamprob);
									spamprobabilities[word] = (double)spamprobabilities[word] + Math.Exp(spamprob);




									if (prob > lowestProb)
										s = s + (prob - log2) * (double)wordscount[word];
									else
									{ 
										s = s + prob * (double)wordscount[word];
									}

									probabilities[word] = Math.Exp(prob);


			}

			string[] probabilitieskeys = new string[allprobabilities.Count];
			allprobabilities.Keys.CopyTo(probabilitieskeys,0);

			double[] values = new double[allprobabilities.Count];
			allprobabilities.Values.CopyTo(values, 0);

			double[] probvalues = new double[probabilities.Count];
			probabilities.Values.CopyTo(probvalues,0);

			int c;
			for (c=0; c<probabilitieskeys.Length;c++)
			{
				// This pairs the values of two different hashtables by position and relies on them
				// enumerating their keys in the same order.
				values[c] = probvalues[c] / values[c];
			}


			for (c=0; c<probabilitieskeys.Length;c++)
			{
				values[c] = System.Math.Abs(values[c] - 0.5);
			}

			// Sorted by distance from 0.5, largest first, so the most decisive words lead.
			Array.Sort(values, probabilitieskeys);
			Array.Reverse(values);
			Array.Reverse(probabilitieskeys);

			string msgtype = "";
			double importantweight;

			// The larger log score wins. A tie is judged normal.
			if ((double)stat["normal"] < (double)stat["spam"])
			{
				msgtype = "spam";
				importantweight = (double)stat["normal"];
			}
			else
			{
				msgtype = "normal";
				importantweight = (double)stat["spam"];
			}

			double probability = 0;

			stat["normal"] = (double)stat["normal"] - importantweight;

			// Scores are shifted by the winning score; a difference at or below 54*log10(0.5),
			// about -16.3, is left out of probability.
			if ((double)stat["normal"] > 54 * Math.Log10( 0.5 ) )
					probability = probability + Math.Exp((double)stat["normal"]);

			stat["spam"] = (double)stat["spam"] - importantweight;

			if ((double)stat["spam"] > 54 * Math.Log10( 0.5 ) )
					probability = probability + Math.Exp((double)stat["spam"]);

			Hashtable important = new Hashtable();
			// At most the 20 most decisive words are examined. Only msgtype is returned, so
			// probability and important do not affect the result.
			for (c=0;c<20 && c<probabilitieskeys.Length;c++)
			{
				try
				{
				if ((double)probabilities[probabilitieskeys[c]] / (double)allprobabilities[probabilitieskeys[c]] >= 0.25)
					important.Add(probabilitieskeys[c], (double)probabilities[probabilitieskeys[c]] / (double)allprobabilities[probabilitieskeys[c]]);
				} 
				catch (Exception e) { System.Windows.Forms.MessageBox.Show("Something has gone wrong, this is the error message, most likely you won't have any use for it. But please take a moment and write it down and send an email with the message and you recent actions to bug@mailfilter.example: " + e.Message, "SPAM-Trap", MessageBoxButtons.OK, MessageBoxIcon.Error); }
			}

			return msgtype;

		}

	}


}
