using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Drives the p4.exe command line. The state is static and shared across the process.
	/// </summary>
	public class Perforce
	{
		/// <summary>
		/// List of cached files to edit.
		/// </summary>
		private static List<string> CachedEdit = new List<string>();

		/// <summary>
		/// List of cached files to add.
		/// </summary>
		private static List<string> CachedAdd = new List<string>();

		/// <summary>
		/// The current change list.
		/// </summary>
		public static int ChangeList = 0;

		/// <summary>
		/// Gets a value indicating whether this <see cref="Dalnorex.Utility.Perforce"/> cache is enabled.
		/// </summary>
		/// <value><c>true</c> if cache enabled; otherwise, <c>false</c>.</value>
		public static bool CacheEnabled { get; private set; }

		private static string _ChangeListDescription;

		/// <summary>
		/// Gets or sets the change list description.
		/// </summary>
		public static string ChangeListDescription
		{
			get
			{
				return _ChangeListDescription;
			}
			set
			{
				if (value == null) _ChangeListDescription = _DefaultDescription;
				else _ChangeListDescription = value;
			}
		}

		private static string _DefaultDescription = "Unity Build - DO NOT SUBMIT!";

		/// <summary>
		/// Gets the current change list.
		/// </summary>
		/// <returns>The current change list.</returns>
		public static int GetChangeList()
		{
			// A negative ChangeList means no changelist should be used, so callers fall back to
			// the default one.
			if (ChangeList < 0) return 0;

			// If we've already established a change list and it's still outstanding, reuse it
			var result = "";
			if (ChangeList > 0)
			{
				result = Command.RunCommand("p4.exe", "describe -s " + ChangeList, null);
				// The cached changelist is reused only if p4 still describes it; otherwise a new
				// one is looked for.
				if (result.StartsWith("Change " + ChangeList)) return ChangeList;
				ChangeList = 0;
			}

			// Get username and stream
			result = Command.RunCommand("p4.exe", "info", null);
			var username = "";
			var clientname = "";
			foreach (var line in result.Split('\n'))
			{
				// Split(':')[1] keeps only the text up to any second colon in the value.
				if (line.StartsWith("User name:")) username = line.Split(':')[1].Trim();
				else if (line.StartsWith("Client name:")) clientname = line.Split(':')[1].Trim();
			}

			// New change needed
			// Define change list description
			var projPath = System.Environment.GetEnvironmentVariable("MELRAVIKProjectPath");
			// The project name is the name of the directory that contains the path, so the
			// variable is expected to end in a separator. For example, "C:\Proj\Game\" gives
			// "Game".
			var projName = Path.GetFileName(Path.GetDirectoryName(projPath));
			var description = projName + " - " + ChangeListDescription;

			// Build list of active changes
			result = Command.RunCommand("p4.exe", "changes -i -L -s pending -u " + username + " -c " + clientname, null);
			var curChangeList = 0;
			// Each "Change N" line sets the current number, and a later description line that
			// matches selects N. So "Change" lines must come before their descriptions.
			foreach (var line in result.Split('\n'))
			{
				if (line.StartsWith("Change ")) curChangeList = Convert.ToInt32(line.Split(' ')[1]);
				else if (line.Contains(description))
				{
					ChangeList = curChangeList;
					return ChangeList;
				}
			}

			var template = "Change: new\n" +
			               "Status: new\n" +
			               "Description:\n" +
			               "\t" + description + "\n";
			result = Command.RunCommand("p4.exe", "change -i", template);
			if (result.StartsWith("Change")) 
			{
				// The output is expected to begin "Change N ...", so the second space-separated
				// token is the number.
				ChangeList = Convert.ToInt32(result.Split(' ')[1]);
				return ChangeList;
			}
			ChangeList = 0;
			return ChangeList;
		}

		/// <summary>
		/// Enables the cache.
		/// </summary>
		public static void EnableCache()
		{
			CacheEnabled = true;
		}

		/// <summary>
		/// Flushes the cache to Perforce.
		/// </summary>
		public static void FlushCache()
		{
			// Files queued while caching are opened in one p4 call through an argument file (-x),
			// one path per line.
			if (CachedEdit.Count() > 0)
			{
				string tempFile = Path.GetTempFileName();
				StreamWriter writer = new StreamWriter(tempFile);
				foreach (string file in CachedEdit)
				{
					string filename = file;
					writer.Write(filename + "\r\n");
				}
				writer.Close();
				int changelist = GetChangeList();
				if (changelist > 0) Command.RunCommand("p4.exe", "-x " + tempFile + " edit -c " + changelist, null);
				else Command.RunCommand("p4.exe", "-x " + tempFile + " edit", null);

				File.Delete(tempFile);
				CachedEdit.Clear();
			}
			if (CachedAdd.Count() > 0)
			{
				string tempFile = Path.GetTempFileName();
				StreamWriter writer = new StreamWriter(tempFile);
				foreach (string file in CachedAdd)
				{
					string filename = file;
					writer.Write(filename + "\r\n");
				}
				writer.Close();
				int changelist = GetChangeList();
				if (changelist > 0) Command.RunCommand("p4.exe", "-x " + tempFile + " add -c " + changelist, null);
				else Command.RunCommand("p4.exe", "-x " + tempFile + " add", null);

				File.Delete(tempFile);
				CachedAdd.Clear();
			}
			// The cache is switched off after a flush, so later calls run immediately until
			// EnableCache is called again.
			CacheEnabled = false;
		}

		/// <summary>
		/// Check out or add the specified file
		/// </summary>
		/// <param name="filename">The file to checkout or add.</param>
		///<param name="description">Change List Description.</param>
		public static void CheckoutOrAdd(string filename, string description = null)
		{
			// Edit is tried first and add second, so whichever one applies to the file takes
			// effect.
			Checkout(filename, description);
			Add(filename, description);
		}

		/// <summary>
		/// Do the work of checking out a file for add/edit
		/// </summary>
		/// <param name="filename">The file to checkout.</param>
		/// <param name="description">Change List Description.</param>
		public static void Checkout(string filename, string description = null)
		{
			// A null description resets the shared description to the default, so it affects every
			// later changelist lookup.
			ChangeListDescription = description;
			if (CacheEnabled)
			{
				CachedEdit.Add(filename);
				// Clears read-only at once so the file can be written before the deferred p4 edit
				// runs.
				if (File.Exists(filename)) File.SetAttributes(filename, FileAttributes.Normal);
			}
			else
			{
				int changelist = GetChangeList();
				if (changelist > 0) Command.RunCommand("p4.exe", "edit -c " + changelist + " \"" + filename + "\"", null);
				else Command.RunCommand("p4.exe", "edit \"" + filename + "\"", null);
			}
		}

		/// <summary>
		/// Do the work of adding a file
		/// </summary>
		/// <param name="filename">The file to add.</param>
		///<param name="description">Change List Description.</param>
		public static void Add(string filename, string description = null)
		{
			ChangeListDescription = description;
			if (CacheEnabled)
			{
				CachedAdd.Add(filename);
			}
			else
			{
				int changelist = GetChangeList();
				if (changelist > 0) Command.RunCommand("p4.exe", "add -c " + changelist + " \"" + filename + "\"", null);
				else Command.RunCommand("p4.exe", "add \"" + filename + "\"", null);
			}
		}

		/// <summary>
		/// Do the work of replacing a file with another
		/// </summary>
		/// <param name="srcName">The old file to replace.</param>
		/// <param name="dstName">The new file to replace it with.</param>
		/// <param name="removeSource">If set to <c>true</c>, deletes the old file first.</param>
		///<param name="description">Change List Description.</param>
		public static void CheckoutAndReplace(string srcName, string dstName, bool removeSource = false, string description = null)
		{
			// Nothing happens when the source is missing.
			if (!File.Exists(srcName)) return;

			// Compare timestamps and fileSize to check to see if we want to replace the file at all
			// This avoids opening up useless changelists to Perforce
			DateTime srcDateTime = File.GetLastWriteTimeUtc(srcName);

			bool existing = File.Exists(dstName);
			if (existing)
			{
				DateTime dstDateTime = File.GetLastWriteTimeUtc(dstName);
				// The replace is skipped only when both the write time and the size match exactly,
				// with no content check.
				if (DateTime.Compare(srcDateTime, dstDateTime) == 0)
				{
					FileStream srcStream = File.OpenRead(srcName);
					long srcSize = srcStream.Length;
					srcStream.Close();

					FileStream dstStream = File.OpenRead(dstName);
					long dstSize = dstStream.Length;
					dstStream.Close();

					if (srcSize == dstSize)
					{
						if (removeSource) File.Delete(srcName);
						return;
					}
				}
			}

			Perforce.Checkout(dstName, description);

			// Files synced from Perforce may be read-only, which would make the copy or delete
			// fail.
			if (existing) File.SetAttributes(dstName, FileAttributes.Normal);

			if (!removeSource)
			{
				File.Copy(srcName, dstName, true);
			}
			else
			{
				// File.Move fails when the target exists, so the old destination is removed first.
				if (existing) File.Delete(dstName);
				File.Move(srcName, dstName);
			}

			File.SetAttributes(dstName, FileAttributes.Normal);
			// The source timestamp is copied to the destination, so an unchanged rerun hits the
			// skip check above.
			File.SetLastWriteTimeUtc(dstName, srcDateTime);

			// A new destination needs "add"; the earlier Checkout on a missing file is not enough.
			if (!existing)
			{
				Perforce.Add(dstName, description);
			}
		}
	}
}
