using System;
using System.IO;
using Xunit;

// The program works in its own folder: tests move the working directory, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvaNor.Tests
{
	/// <summary>
	/// A working directory holding a new corpus folder, as the program ships it
	/// </summary>
	public class CorpusFolder : IDisposable
	{
		private readonly string previous = Environment.CurrentDirectory;
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public CorpusFolder(string stat = "spam 0\nnormal 0\nrespam 0\nrenormal 0\n", string normal = "", string spam = "")
		{
			foreach (string name in new[] { "normal", "spam", "stat", "history" })
				Directory.CreateDirectory(Path.Combine(folder, "corpus", name));
			File.WriteAllText(Path.Combine(folder, "corpus", "normal", "db"), normal);
			File.WriteAllText(Path.Combine(folder, "corpus", "spam", "db"), spam);
			File.WriteAllText(Path.Combine(folder, "corpus", "stat", "db"), stat);
			Environment.CurrentDirectory = folder;
		}

		public static string Read(params string[] path)
		{
			return File.ReadAllText(Path.Combine("corpus", Path.Combine(path)));
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = previous;
			Directory.Delete(folder, true);
		}
	}
}
