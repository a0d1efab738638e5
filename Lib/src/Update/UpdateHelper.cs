/*
 * Fetches the update description for this product in the background and exposes it as UpdateInfos.
 * Creating an instance immediately starts a BackgroundWorker. DoWork downloads the text through
 * WebHelper and parses it as JSON, and RunWorkerCompleted then sets InfoReady and raises
 * Initialized. Until then UpdateInfos is null, so readers of UpdateInfos or NeueVersionVorhanden
 * should wait for Initialized.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Update;

namespace Lib.Update
{
	public class UpdateHelper
	{
		[NotNull]
		private readonly BackgroundWorker _worker;
		private string? _dateiUrl;
		/// <summary>
		/// Raised once the background fetch has finished, whether or not UpdateInfos was obtained.
		/// </summary>
		public EventHandler<EventArgs>? Initialized;

		public bool InfoReady { get; private set; }
		public bool InfoVorhanden => this.UpdateInfos != null;

    [CanBeNull]
    public UpdateInfos? UpdateInfos { get; private set; }
    /// <summary>
    /// False when no update information was loaded; otherwise the published version is compared
    /// with Settings.VersionNumber through ErsteGrößer.
    /// </summary>
    public bool NeueVersionVorhanden => this.IstNeueVersionVorhanden();
    private bool IstNeueVersionVorhanden()
    {
        bool returnValue = false;
        if (this.UpdateInfos != null)
        {
            returnValue = this.UpdateInfos.Version.ErsteGrößer(Settings.VersionNumber);
        }
        return returnValue;
    }

    public UpdateHelper(
            string dateiUrl = null!)
        {
			Logger.Log("UpdateHelper.Constructor()");
            _worker = new ();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            Ini(dateiUrl);
        }

		private void Ini(string? dateiUrl)
		{
			Logger.Log("UpdateHelper.Ini()");
			// Null selects the default URL derived from Settings.Flavour.
			if (dateiUrl == null)
			{
				this._dateiUrl = GetUrl();
			}
			else
			{
				this._dateiUrl = dateiUrl;
			}
			this._worker.RunWorkerAsync();
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Logger.Log("UpdateHelper._worker_RunWorkerCompleted()");
			// BackgroundWorker raises this event even when DoWork threw, and e.Error is not
			// examined, so InfoReady only means the attempt is over, not that UpdateInfos is set.
			InfoReady = true;
			if (Initialized != null)
			{
				Initialized(this, EventArgs.Empty);
			}
		}

		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			Logger.Log("UpdateHelper._worker_DoWork()");
			UpdateInfos = GetUpdateInfos();
		}

		public static string? GetInhalt([NotNull] string url)
		{
			return WebHelper.GetInhalt(url, false);
		}

		public UpdateInfos GetUpdateInfos()
		{
			Logger.Log("UpdateHelper.GetUpdateInfos()");
			Logger.IndentLevel++;
			UpdateInfos returnValue = GetUpdateInfos(_dateiUrl);
			Logger.IndentLevel--;
			Logger.Log("UpdateHelper.GetUpdateInfos()-finisch");
			return returnValue;
		}

		private static string GetUrl()
		{
			return OnlineHelper.GetUrl(GetFileName(), true);
		}

		private static string GetFileName()
		{
			// Flavour.LxhvPlus gives LxhvPlus2025.txt; any flavour not listed gives Qi2025.txt.
			return $"{GetFlavourName()}2025.txt";
		}

		private static string GetFlavourName()
		{
			return Settings.Flavour switch
                       {
                           Flavour.Lxhv => "Lxhv",
                           Flavour.LxhvPlus => "LxhvPlus",
                           _ => "Qi"
                       };
		}

		[CanBeNull]
		public static UpdateInfos GetUpdateInfos([NotNull] string url)
		{
			Logger.Log($"UpdateHelper.GetUpdateInfos(" + url + ")");
			Logger.IndentLevel++;
			UpdateInfos? updateInfos = null;
			string? inhalt = GetInhalt(url);
			// Returns null when nothing was fetched or the content could not be parsed; parse
			// errors are logged, not thrown.
			if (inhalt != null)
			{
				try
				{
					// The UTF-8 bytes of the text are read as JSON and mapped onto UpdateInfos
					// through its DataMember properties.
					XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(inhalt), new XmlDictionaryReaderQuotas());
					DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UpdateInfos));
					updateInfos = (UpdateInfos) serializer.ReadObject(reader, true);
				}
				catch (Exception e)
				{
					Logger.LogException(e);
				}
			}
			Logger.IndentLevel--;
			Logger.Log($"UpdateHelper.GetUpdateInfos(mitUrl)-finisch");
			return updateInfos;
		}

		/// <summary>
		/// Serializes the object to JSON in memory and decodes the bytes with Encoding.Default.
		/// </summary>
		public static string GetJson([NotNull] UpdateInfos infos)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(infos.GetType());
			string json;
			using (var ms = new MemoryStream())
			{
				XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(ms);
				serializer.WriteObject(ms, infos);
				json = Encoding.Default.GetString(ms.ToArray());
				writer.Flush();
			}
			return json;
		}
	}
}
