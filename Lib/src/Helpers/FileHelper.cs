/*
 * File-system utilities for probing, clearing, recreating and copying directories. DeleteDirectory
 * first strips every folder of its files through DeleteDirectory_ and then removes the tree.
 * DeleteDirectoryInDirectory removes subfolders whose name is in a list, at any depth.
 * DeleteFilesInDirectoryNachMuster removes files whose path contains one of several substrings and
 * keeps all folders. The public entry points return quietly when the start folder is missing;
 * their private recursive helpers assume it exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Lib.Annotations;

namespace Lib.Helpers
{
	public static class FileHelper
	{
		/// <summary>
		/// Writability is tested by listing subfolders and then creating and removing a Test
		/// subfolder. Any exception yields false with its message; otherwise the result is true
		/// with a null message.
		/// </summary>
		public static bool IsDirectoryWritable([NotNull] string dirPath, out string message)
		{
			message = null;
			try
			{
				DirectoryInfo di = new DirectoryInfo(dirPath);
				di.GetDirectories();
				di.CreateSubdirectory(@".\Test").Delete();
			}
			catch (Exception e)
			{
				message = e.Message;
				return false;
			}
			return true;
		}

		[NotNull]
		public static string GetApplicationPath()
		{
			// GetDirectoryName returns null for a root path; that case is turned into an exception
			// so the result is never null.
			return Path.GetDirectoryName(Application.ExecutablePath) ?? throw new NullReferenceException("Application.ExecutablePath==null");
		}

		public static void RecreateDirectory([NotNull] string dirName)
		{
			// Leaves dirName existing and empty, whether or not it existed before.
			DeleteDirectory(dirName);
			Directory.CreateDirectory(dirName);
		}

		public static void DeleteDirectory(string dirPath)
		{
			DeleteDirectory_(dirPath);
			if (Directory.Exists(dirPath))
			{
				Directory.Delete(dirPath, true);
			}
		}

		public static void DeleteDirectoryInDirectory(string dirPath, List<string> dirsToDelete)
		{
			if (!Directory.Exists(dirPath))
			{
				return;
			}
			//get the info for all directories found in parentDir.
			string[] directoryInDirectory = Directory.GetDirectories(dirPath);
			//traverse the list, using foreach.
			foreach (string dir in directoryInDirectory)
			{
				// Matching is by exact, case-sensitive folder name. Matched folders are deleted
				// with all their content, and the others are searched further down. dirPath itself
				// is never deleted.
				if (dirsToDelete.Exists(x => x == Path.GetFileName(dir)))
				{
					Directory.Delete(dir, true);
				}
				else
				{
					DeleteDirectoryNachMuster(dir, dirsToDelete);
				}
			}
		}

		public static void DeleteFilesInDirectoryNachMuster(string dirPath, List<string> musters)
		{
			if (!Directory.Exists(dirPath))
			{
				return;
			}
			foreach (string onePath in Directory.GetFiles(dirPath))
			{
				// The test runs on the full path, so a pattern found in a folder name deletes
				// every file below that folder. For example, the pattern "old" hits all files
				// under a folder named old.
				if (StringContainsMuster(onePath, musters))
				{
					File.Delete(onePath);
				}
			}
			//get the info for all directories found in parentDir.
			string[] directoryInDirectory = Directory.GetDirectories(dirPath);
			//traverse the list, using foreach.
			foreach (string dir in directoryInDirectory)
			{
				// Subfolders are only searched, never deleted, even when they end up empty.
				DeleteFilesNachMuster(dir, musters);
			}
		}

		private static void DeleteDirectoryNachMuster(string dirPath, List<string> dirsToDelete)
		{
			string[] directoryInDirectory = Directory.GetDirectories(dirPath);
			//traverse the list, using foreach.
			foreach (string str in directoryInDirectory)
			{
				DirectoryInfo dirr = new DirectoryInfo(str);
				if (dirsToDelete.Exists(x => x == dirr.Name))
				{
					Directory.Delete(str, true);
				}
				else
				{
					DeleteDirectoryNachMuster(str, dirsToDelete);
				}
			}
		}

		private static void DeleteFilesNachMuster(string dirPath, List<string> musters)
		{
			string[] pathsOnFile = Directory.GetFiles(dirPath);
			//traverse the list, using foreach.
			foreach (string onePath in pathsOnFile)
			{
				// check muster
				if (StringContainsMuster(onePath, musters))
				{
					File.Delete(onePath);
				}
			}

			// now other directories
			string[] directories = Directory.GetDirectories(dirPath);
			foreach (string dir in directories)
			{
				// check muster
				DeleteFilesNachMuster(dir, musters);
			}
		}

		private static bool StringContainsMuster(string str, List<string> musters)
		{
			foreach (string muster in musters)
			{
				// Case-sensitive substring test: an empty pattern matches every path, and an empty
				// list matches none.
				if (str.Contains(muster))
				{
					return true;
				}
			}

			return false;
		}

		public static void CopyDirectory([NotNull] string sourceDir, [NotNull] string targetDir, string searchPattern)
		{
			Directory.CreateDirectory(targetDir);

			// A null or empty searchPattern copies all files; existing target files are
			// overwritten.
			string[] filesOfSource = string.IsNullOrEmpty(searchPattern) ? Directory.GetFiles(sourceDir) : Directory.GetFiles(sourceDir, searchPattern);
			foreach (string file in filesOfSource)
			{
				string nextTargetFilePath = Path.Combine(targetDir, Path.GetFileName(file));
				File.Copy(file, nextTargetFilePath, true);
			}

			// The pattern filters files only, so every subfolder is recreated in the target even
			// if none of its files match.
			string[] subDirsOfSource = Directory.GetDirectories(sourceDir);
			foreach (string subDir in subDirsOfSource)
			{
				// The target subfolder path is derived by replacing the sourceDir text in the
				// subfolder path with targetDir.
				string nextTargetSubDir = subDir.Replace(sourceDir, targetDir);
				CopyDirectory(subDir, nextTargetSubDir, searchPattern);
			}
		}

		private static void DeleteDirectory_(string dirPath)
		{
			if (!Directory.Exists(dirPath))
			{
				return;
			}
			//get the info for all files found in parentDir.
			string[] pathsOnFile = Directory.GetFiles(dirPath);
			//get the info for all directories found in parentDir.
			string[] directoryInDirectory = Directory.GetDirectories(dirPath);
			//traverse the list, using foreach.
			foreach (string onePath in pathsOnFile)
			{
				// Only files are deleted here; the emptied folders are removed afterwards by
				// DeleteDirectory.
				File.Delete(onePath);
			}
			//traverse the list, using foreach.
			foreach (string str in directoryInDirectory)
			{
				DeleteDirectory_(str);
			}
		}
	}
}
