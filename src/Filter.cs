using System;
using System.IO;
using System.Collections;

namespace ElvaNor
{
	public class Filter{
	
		private int nrunique;
		private int nr;

		private Hashtable words;

		// Constructor
		public Filter(string path)
		{
			words = new Hashtable();
			readWords(path);
		}

		// Read words from path and input to Hashtable words
		// This method is called by the initializer (constructor)
		private void readWords(string path) 
		{

			// OpenOrCreate makes an empty corpus file when it is missing, so a new install starts
			// with no words.
			FileStream aFile = File.Open(path,System.IO.FileMode.OpenOrCreate,System.IO.FileAccess.ReadWrite,System.IO.FileShare.Read);
			StreamReader sr = new StreamReader(aFile); 
			try 
			{
				while(sr.Peek() > -1) 
				{
					try 
					{
						string txt = sr.ReadLine();
						string[] words;
						words = txt.Split(' ');
						// A word is counted only once even if the file repeats it; unparsable
						// lines are skipped silently.
						if (!this.words.ContainsKey(words[0].ToLower()))
						{
							this.words.Add(words[0].ToLower(), double.Parse(words[1]));
							// Counts are parsed as int here but as double for the table, so a
							// fractional count makes int.Parse throw after Add, leaving the word
							// added without a count in nr or nrunique.
							this.nr = this.nr + int.Parse(words[1]);
							this.nrunique++;
						}
					} 
					catch (System.Exception) { }
				} 
				sr.Close();
			} 
			catch(System.Exception e) 
			{
				aFile.Close();
				sr.Close();
				Console.WriteLine(e.Message);
				return;
			}
			return;
		}

		// Return the count of the word
		public double Word(string word)
		{
			if (words.ContainsKey(word))
			{
				return (double)words[word];
			}
			else
			{
				return 0;
			}
		}

		// Calculate probability of the word
		public double getProbability(string word)
		{

			if (words.ContainsKey(word))
			{
				// The word's share of all occurrences, so the log is at most 0.
				return Math.Log10( (double)words[word] / this.nr );
			}
			else
			{
				// 0 means unseen, and callers replace it with their floor.
				return 0;
			}
		}

		// Return number of words, included multiple words
		public double getNrOfWords()
		{
			return nr;
		}

		// Return unique number of words
		public double getNrOfUniqueWords()
		{
			return nrunique;
		}

		// Return Hashtable
		public Hashtable getHashtable()
		{
			return words;
		}



	}
}
