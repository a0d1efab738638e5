/*
 * Loads the "OP-Liste" report and its report files for printing a building's open items, and
 * stores the user's chosen file back on the report. SetReport runs once from the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
	public class PrintOffenepostenViewModel : BaseViewModel
	{
		private bool _alleDrucken;
		private ReportFile _reportFile;

		public PrintOffenepostenViewModel(int gebäudeId)
		{
			GebäudeId = gebäudeId;
			// Runs database queries during construction through Global.Database.
			SetReport();
		}

		public int GebäudeId { get; }

		public bool AlleDrucken
		{
			get => _alleDrucken;
			set
			{
				if (value == _alleDrucken) return;
				_alleDrucken = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<ReportFile> ReportFiles { get; set; }

		private Report Report { get; set; }

		public ReportFile ReportFile
		{
			get => _reportFile;
			set
			{
				if (Equals(value, _reportFile)) return;
				_reportFile = value;
				OnPropertyChanged();
			}
		}

		public void SetReportfile()
		{
			if (Report == null) throw new NullReferenceException("Report");
			if (ReportFile == null) throw new NullReferenceException("ReportFile");

			Report.ReportfileId = ReportFile.Id;
			// The report is written to the database only when its EditState is not Unchanged.
			if (Report.EditState != EditState.Unchanged) new ReportManager(Global.Database).Update(Report);
		}

		private void SetReport()
		{
			ReportManager reportMgr = new ReportManager(Global.Database);

			Report = reportMgr.SelectByName("OP-Liste", true);
			var list = new ReportfileManager(Global.Database).SelectByReport(Report.Id);
			ReportFiles = new ObservableCollection<ReportFile>(list);
			// ReportFile stays null when none of the files has the report's current ReportfileId,
			// and SetReportfile then throws until the user picks one.
			ReportFile = ReportFiles.FirstOrDefault(x => x?.Id == Report.ReportfileId);
		}
	}
}
