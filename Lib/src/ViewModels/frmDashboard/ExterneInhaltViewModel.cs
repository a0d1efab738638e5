/*
 * Edits one ExterneInhalt record, either a document path or a web address, loading it by id or
 * starting from an empty record when id is null. IstDokument is derived once from the content via
 * UriHelper.IstDasHttp and drives the prompt in LabelText. Save validates through DataOk, which
 * throws ApplicationException with a German message on the first problem found. It writes only
 * when the record's EditState is not Unchanged.
 */
using System.Windows;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard;

public class ExterneInhaltViewModel : BaseViewModel
{
	[NotNull] private readonly ExterneInhalt _inhalt;
	private bool _istDokument;
	private string _labelText;

	public ExterneInhaltViewModel(int? id)
	{
		_inhalt = id == null ? new ExterneInhalt() : GetExterneInhalt(id.Value);
		IstDokument = !UriHelper.IstDasHttp(_inhalt.Inhalt);
		// Called explicitly because, when IstDokument stays false, its setter returns early and
		// would leave LabelText unset.
		SetLabelText();
	}

	public bool IstDokument
	{
		get => _istDokument;
		set
		{
			if (value == _istDokument) return;
			_istDokument = value;
			OnPropertyChanged(nameof(IstDokument));
			SetLabelText();
		}
	}

	public string Bezeichnung
	{
		get => _inhalt.Bezeichnung;
		set
		{
			if (value == _inhalt.Bezeichnung) return;
			_inhalt.Bezeichnung = value;
			OnPropertyChanged(nameof(Bezeichnung));
		}
	}


	public string Inhalt
	{
		get => _inhalt.Inhalt;
		set
		{
			if (value == _inhalt.Inhalt) return;
			_inhalt.Inhalt = value;
			OnPropertyChanged(nameof(Inhalt));
		}
	}

	public string LabelText
	{
		get => _labelText;
		set
		{
			if (value == _labelText) return;
			_labelText = value;
			OnPropertyChanged(nameof(LabelText));
		}
	}

	private void SetLabelText()
	{
		LabelText = IstDokument
			                    ? "Dokument auswählen"
			                    : "URL eingeben";
	}

	public void Save()
	{
		DataOk();

		if (_inhalt.EditState != EditState.Unchanged)
			Save_();
	}

	private void DataOk()
	{
		string error = null;

		// Checks run in order: empty content, then missing description, then file existence or URI
		// validity; only the first failure is reported.
		if (string.IsNullOrEmpty(Inhalt))
			error = (IstDokument
				         ? "Dateipfad"
				         : "URL") + " darf nicht leer sein!";

		else if (string.IsNullOrEmpty(Bezeichnung))
			error = "Bitte tragen Sie eine Kurzbezeichnung ein, um speichern zu können.";

		else
		{
			if (IstDokument)
			{
				if (!System.IO.File.Exists(Inhalt))
					error = $"Datei '{Inhalt}' existiert nicht!";
			}
			else
			{
				if (!UriHelper.UriIstOk(Inhalt))
					error = $"URI='{Inhalt}' ist ungültig!";
			}
		}

		if (error != null)
			throw new System.ApplicationException(error);
	}

	[NotNull]
	private ExterneInhalt GetExterneInhalt(int id)
	{
		ExterneInhalt ret;

		using (Database db = DatabaseFactory.CreateDatabase())
		{
			db.Open();
			// Falls back to an empty record when nothing is found for the id, so _inhalt is never
			// null.
			ret = new ExterneInhalteManager(db).Select(id, false) ?? new ExterneInhalt();
		}

		return ret;
	}
	private void Save_()
	{
		if (_inhalt == null) throw new System.NullReferenceException(nameof(_inhalt));

		using (Database db = DatabaseFactory.CreateDatabase())
		{
			db.Open();
			new ExterneInhalteManager(db).Update(_inhalt);
		}
	}
}
