/*
 * Copies a directory tree while filtering each file and subdirectory name through one regular
 * expression chosen by ArchivType, plus an exact-name exclusion list. The constructor builds the
 * expression once. CopyDirectory starts CopyAll, which copies the passing files and then recurses
 * into the passing subdirectories. IsMatch logs each decision. IsTestMatch is a separate static
 * check built from its own pattern list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Lib.Annotations;
using Lib.Enums;

namespace Lib.Tasks
{
	public class ArchivHelper
	{
		[NotNull]
		private readonly Regex _regex;

		public ArchivHelper([NotNull] ArchivType archivType)
		{
			var regexString = GetRegexString(archivType);
			Logger.Log($"ArchivHelper.RegexString=({regexString})");
			_regex = new Regex(regexString);
		}

		/// <summary>
		/// zielDir is not created here and files are copied straight into it, so it must already
		/// exist; existing target files are overwritten.
		/// </summary>
		public void CopyDirectory([NotNull] string sourceDir, [NotNull] string zielDir, [NotNull] List<string> ausnahmen)
		{
			DirectoryInfo di1 = new DirectoryInfo(sourceDir);
			DirectoryInfo di2 = new DirectoryInfo(zielDir);
			CopyAll(di1, di2, ausnahmen);
		}

		void CopyAll([NotNull] DirectoryInfo source, [NotNull] DirectoryInfo target, [NotNull] List<string> ausnahmen)
		{
			foreach (FileInfo fileInfo in source.GetFiles())
			{
				// Exclusions compare whole names with ==, so they are case-sensitive and never
				// match parts of a name.
				if (!ausnahmen.Exists(x => x == fileInfo.Name) && IsMatch(fileInfo.Name))
				{
					Logger.Log($"Kopiere '{fileInfo.FullName}'");
					fileInfo.CopyTo(Path.Combine(target.FullName, fileInfo.Name), true);
				}
				else
				{
					Logger.Log($"Verweigert: '{fileInfo.FullName}'");
				}
			}
			foreach (DirectoryInfo directoryInfo in source.GetDirectories())
			{
				// A refused directory is skipped with all its contents; with
				// ArchivType.Datenbanken only names ending in .hvd pass, so ordinary
				// subdirectories are not entered.
				if (!ausnahmen.Exists(x => x == directoryInfo.Name) && IsMatch(directoryInfo.Name))
				{
					Logger.Log($"Kopiere '{directoryInfo.FullName}'");
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(directoryInfo.Name);
					this.CopyAll(directoryInfo, nextTargetSubDir, ausnahmen);
					continue;
				}
				Logger.Log($"Verweigert: '{directoryInfo.FullName}'");
			}
		}

		public bool IsMatch([NotNull] string input)
		{
			var returnValue = _regex.IsMatch(input);
			Logger.Log($"ArchivHelper.IsMatch({input})<--{returnValue}");
			return returnValue;
		}

		[NotNull]
		private static string GetRegexString(ArchivType archivType)
		{
			string bat = @"exe$|EXE$|dll$|DLL$|bat$|pdb$|lnk$|config$|manifest$|ini$|INI$|msm$|isl$|dat$|DAT$|url$|xml$|lng$|llx$|chm$|\.ocx$|ltpl$|~crd$|~lst$|crp$|crv$|lsp$|lsv$|bin$|bmp$|jpg$|png$|PNG$|ico$|db$|MDB$|mdb$|ldb$|cab$|CAB$|hvd_BKUP$|backup$|hds$|hvs$|hv$|version_PCHV.txt$";
			string datenbanken = @"hvd$";
			string verzeichnisse = @"^de\-|^de$|^de\\.*$|^ActiveX$|^IS24$|^Temp$|^Temp\\.*$|^Sites$|^Sites\\.*$|^Debug$|^Debug\\.*$";
			// regexstring1 and regexstring2 wrap the alternatives in a negative lookahead repeated
			// at every position, so a name matches only if no alternative matches anywhere in it.
			// For setup.exe, exe$ matches before the end, so IsMatch is false and the file is
			// refused, while brief.docx passes. Alternatives beginning with ^ can only match at
			// the start of the name.
			string regexstring1 = "^((?!";
			string regexstring2 = ").)*$";
			// Datenbanken is a plain positive match that accepts only names ending in .hvd;
			// Documente also refuses hvd endings, and every other type uses the list without them.
			return archivType switch
                   {
                       ArchivType.Datenbanken => @"\.hvd$",
                       ArchivType.Documente => $"{regexstring1}{bat}|{verzeichnisse}|{datenbanken}{regexstring2}",
                       _ => $"{regexstring1}{bat}|{verzeichnisse}{regexstring2}"
                   };
		}

		public static bool IsTestMatch([NotNull] string input)
		{
            Regex regex = new Regex(GetTestString());
			return regex.IsMatch(input);
		}

		[NotNull]
		private static string GetTestString()
		{
			string bat = @"\.bat$|\.config$|\.dll$|\.DLL$|\.exe$|\.EXE$|\.hv$|\.hvd_BKUP$|\.manifest$|\.MDB$|\.mdb$|\.xml$|\.isl$|\.chm$|\.llx$|\.lng$|\.ltpl$|\.~crd$|\.~lst$|\.bin$|\.lsp$|\.lsv$|\.crp$|\.crv$|\.ocx$|.msm$";
			string verzeichnisse = @"^Sites$|^Sites\\.*$|^de$|^de\-|^de\\.*$|^Debug$|^Debug\\.*$|^Temp$|^Temp\\.*$";
			return $"^((?!{bat}|{verzeichnisse}).)*$";
		}
	}
}
