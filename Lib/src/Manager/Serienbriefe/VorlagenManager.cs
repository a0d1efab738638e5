/*
 * Maps Vorlage records to and from the Vorlagen table for the generic BaseManager and merges them
 * with the .doc, .docx and .crd files in the EigeneBriefvorlagen folder under the application
 * path. SelectMitDateien matches each record to a file by its file name, marks whether the file
 * exists, and adds a default entry built from the file name for each file that has no record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using Lib.Model.Serienbirefe;

namespace Lib.Manager.Serienbriefe
{
	public class VorlagenManager : BaseManager<Vorlage>
	{
		public VorlagenManager(Database db)
			: base(db)
		{
		}

		[NotNull]
		public List<Vorlage> SelectMitDateien()
		{
			Logger.Log("VorlagenManager.SelectMitDateien()");
			Logger.IndentLevel++;
			var result = new List<Vorlage>();
			var vorlagen = Select();
			var dateien = SelectDateien();

			foreach (var vorlage in vorlagen)
			{
				// String equality is case-sensitive: a record "Brief.doc" and a file "brief.doc"
				// do not match, so the record is marked without file and the file is added again
				// as a default entry. Matched files are removed, so a second record with the same
				// name is marked missing.
				var file = dateien.Find(x => x == vorlage.Dateiname);
				if (file != null)
				{
					vorlage.DateiVorhanden = true;
					dateien.Remove(file);
				}

				vorlage.DateiVorhanden = (file != null);
				result.Add(vorlage);
			}

			// Files still in the list have no record.
			foreach (var file in dateien)
			{
				var vorlage = Vorlage.GetDefaultVorlage(file);
				result.Add(vorlage);
			}

			// Every entry, loaded or created, is reset to Unchanged and then Constructed is
			// called, so none of them starts out as changed.
			foreach (var vorlage in result)
			{
				vorlage.EditState = EditState.Unchanged;
				vorlage.Constructed();
			}

			Logger.IndentLevel--;
			Logger.Log("VorlagenManager.SelectMitDateien()-finisch");
			return result;
		}

		/// <summary>
		/// Throws an ApplicationException if the folder is missing, which makes SelectMitDateien
		/// fail as well.
		/// </summary>
		[NotNull]
		public static string GetEigeneSerienbriefeVerzeichnis()
		{
			var result = Path.Combine(Global.ApplicationPath, "EigeneBriefvorlagen");
			if (!Directory.Exists(result))
			{
				var s = "Verzeichnis '" + result + "' existiert nicht!";
				throw new ApplicationException(s);
			}

			return result;
		}

		[NotNull]
		private List<string> SelectDateien()
		{
			Logger.Log("VorlagenManager.SelectDateien()");
			Logger.IndentLevel++;
			// The extension test lowercases the whole path, so ".DOC" or ".Docx" also match; only
			// the top folder is searched.
			var files = Directory.GetFiles(GetEigeneSerienbriefeVerzeichnis(), "*.*")
				.Where(file => file.ToLower().EndsWith(".doc") || file.ToLower().EndsWith(".docx") || file.ToLower().EndsWith(".crd"));
			var result = new List<string>();
			foreach (var file in files)
			{
				// Only the file name is kept, since Dateiname values are compared without a
				// folder.
				result.Add(Path.GetFileName(file));
			}

			Logger.IndentLevel--;
			Logger.Log("VorlagenManager.SelectDateien()-finisch");
			return result;
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
					{
						new TabField("Id", DbType.Int32, true, true, true),
						new TabField("EmpfängerkreisId", DbType.Int32),
						new TabField("BriefartId", DbType.Int32),
						new TabField("Bezeichnung", DbType.String),
						new TabField("Dateiname", DbType.String),
						new TabField("Beschreibung", DbType.String),
						new TabField("Aktiv", DbType.Boolean),
						new TabField("Bezugsdatum", DbType.DateTime),
					};
		}

		protected override object[] _ItemToValues([NotNull] Vorlage item)
		{
			// Order must match _GetFields; the EmpfängerkreisId enum is stored as its int value.
			return new object[]
					{
						item.Id,
						(int)item.EmpfängerkreisId,
						item.BriefartId,
						item.Bezeichnung,
						item.Dateiname,
						item.Beschreibung,
						item.Aktiv,
						item.Bezugsdatum,
					};
		}

		/// <summary>
		/// Reads values by position in _GetFields order; BriefartId and Bezugsdatum may come back
		/// as null.
		/// </summary>
		protected override Vorlage _ValuesToItem([NotNull] object[] values)
		{
			var x = new Vorlage();
			var cnt = 0;
			x.Id = DbTools.GetInt(values[cnt++]);
			x.EmpfängerkreisId = (Empfängerkreis)DbTools.GetInt(values[cnt++]);
			x.BriefartId = DbTools.GetIntNullable(values[cnt++]);
			x.Bezeichnung = DbTools.GetString(values[cnt++]);
			x.Dateiname = DbTools.GetString(values[cnt++]);
			x.Beschreibung = DbTools.GetString(values[cnt++]);
			x.Aktiv = DbTools.GetBoolean(values[cnt++]);
			x.Bezugsdatum = DbTools.GetDateTimeNullable(values[cnt]);

			return x;
		}

		protected override string _GetTabName()
		{
			return "Vorlagen";
		}
	}
}
