/*
 * Backs the update dialog: it shows the installed and published versions plus the service pack
 * notes, and it downloads and launches the update file. The constructor reads the UpdateHelper's
 * values once, so the helper must have finished fetching first. StartDownload fetches the file
 * asynchronously into the chosen directory. When the download completes, a batch file that runs
 * the download is written and started, and the application is ended.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using Lib.Annotations;
using Lib.Helpers;
using Lib.ViewModels;

namespace Lib.Update
{
	public class UpdateViewModel : BaseViewModel
	{
		[NotNull]
		private readonly ServicePackViewModel _servicePack;
		private bool _isInProgress;
		private string? _progressBezeichnung;
		private string? _localPath;
		private string? _verzeichnis;
		private string? _beschreibung;
		private readonly bool _istUpdate;

		public string? Dateiname => _servicePack.Dateiname;
		public string? Verzeichnis
		{
			get => _verzeichnis;
			set
			{
				if (value == _verzeichnis)
					return;

				_verzeichnis = value;
				// Notifies only on an actual change, as the other setters do.
				OnPropertyChanged("Verzeichnis");
			}
		}

		public bool IstUpdate => _istUpdate;
		public string? Beschreibung { get => _beschreibung;
			set
			{
				if (value == _beschreibung)
					return;

				_beschreibung = value;
				OnPropertyChanged("Beschreibung");
			}
		}

		public string ProduktName => Global.AppSettings.AppName;

		public string InstallierteVersion => Settings.VersionNumber;

		public string? AktuelleVersion => _servicePack.Version;

		public System.Collections.Generic.List<ServicePack>? ServicePacks => _servicePack.ServicePacks;

		public bool IsInProgress
		{
			get => _isInProgress;
			set
			{
				if (_isInProgress != value)
				{
					_isInProgress = value;
					OnPropertyChanged("IsInProgress");
				}
			}
		}

		public string? ProgressBezeichnung {
			get => _progressBezeichnung;
			set
			{
				if (value == _progressBezeichnung)
					return;

				_progressBezeichnung = value;
				OnPropertyChanged("ProgressBezeichnung");
				Logger.Log($"ProgressBezeichnung<--{_progressBezeichnung}");
			}
		}

		public UpdateViewModel([NotNull] UpdateHelper updateHelper)
		{
			Logger.Log("UpdateViewModel.Constructor()");
			_istUpdate = updateHelper.NeueVersionVorhanden;
			_servicePack = new ServicePackViewModel(updateHelper.UpdateInfos);
			// Expands the first service pack entry so its lines are visible from the start.
			if (_servicePack.ServicePacks.Count > 0 && _servicePack.ServicePacks[0] != null)
			{
				_servicePack.ServicePacks[0].IsExpanded = true;
			}

			Verzeichnis = GetPathForUpdate();
			Beschreibung = _istUpdate ? "Es ist eine neuere Programmversion verfügbar. Möchten Sie diese herunterladen und installieren?" :
                "Es steht keine neue Programmversion zur Verfügung.";
        }

		public void StartDownload([NotNull] string verzeichnis)
		{
			Logger.Log("UpdateViewModel.StartDownload()");
			// A second call while a download is running does nothing.
			if (!IsInProgress)
			{
				// The chosen directory is stored so GetPathForUpdate offers it next time, as long
				// as it still exists.
				Global.Konfig.UpdateVerzeichnis = verzeichnis;
				IsInProgress = true;
				Uri uri = new Uri(OnlineHelper.GetUrl(_servicePack.Dateiname, true));
				if (_servicePack.Dateiname != null)
				{
					// With verzeichnis C:\Updates and Dateiname Setup.exe the result is
					// C:\Updates\Setup.exe; an earlier file with that name is deleted first.
					_localPath = Path.Combine(verzeichnis, _servicePack.Dateiname);
					if (File.Exists(_localPath))
					{
						File.Delete(_localPath);
					}
					WebClient? wc = new WebClient {Credentials = WebHelper.GetCredential()};
					IsInProgress = true;
					wc.DownloadFileAsync(uri, _localPath);
					wc.DownloadProgressChanged += Wc_DownloadProgressChanged;
					wc.DownloadFileCompleted += Wc_DownloadFileCompleted;
				}
			}
		}

		private void Wc_DownloadFileCompleted(object sender, [NotNull] AsyncCompletedEventArgs e)
		{
			Logger.Log("UpdateViewModel.Wc_DownloadFileCompleted()");
			// Reset first, so the exceptions thrown below still leave IsInProgress false.
			IsInProgress = false;
			if (e.Error == null)
			{
				if (File.Exists(_localPath))
				{
					// The batch waits one second before running the download; ApplicationBeenden,
					// called right after the batch is started, ends this program.
					string batchPath = this.CreateBatch(_localPath);
					this.StartBatch(batchPath);
                    Global.ApplicationBeenden(true);
				}
				else
				{
					throw new ApplicationException($"Die Datei '{this._localPath}' existiert nicht!");
				}
			}
			else
			{
				throw e.Error;
			}
		}

		private void StartBatch(string pathToBatch)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(pathToBatch);
			startInfo.CreateNoWindow = true;
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(pathToBatch);
			Process.Start(startInfo);
		}

		private string CreateBatch(string pathToUpdate)
		{
			// Update.bat is written next to the application and replaced on each update.
			string path = Path.Combine(FileHelper.GetApplicationPath(), "Update.bat");
			using (StreamWriter writer = new StreamWriter(File.Create(path)))
			{
				writer.WriteLine("@ECHO OFF");
				writer.WriteLine("TIMEOUT /t 1 /nobreak > NUL");
				writer.WriteLine($"\"{pathToUpdate}\"");
			}
			return path;
		}

		private void Wc_DownloadProgressChanged(object sender, [NotNull] DownloadProgressChangedEventArgs e)
		{
			// A progress of 42 percent becomes the text 42.
			ProgressBezeichnung = e.ProgressPercentage.ToString();
		}

		private string GetPathForUpdate()
		{
			string? verzeichnis = Global.Konfig.UpdateVerzeichnis;
			// A stored directory that is missing, empty or no longer exists falls back to the temp
			// folder under the local application data folder, which is created if absent.
			if (string.IsNullOrEmpty(verzeichnis) || !Directory.Exists(verzeichnis))
			{
				verzeichnis = this.GetTempPath();
			}
			return verzeichnis;
		}

		private string GetTempPath()
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}
	}
}
