/*
 * Builds the data for the data-protection control list from address models that carry selection
 * flags. GetData opens a database and loads the administrator together with its bank account. It
 * flattens the selected addresses and contracts into Slave rows, stores the result with the base
 * class's SaveData and returns it. GetTestData returns what ReadData yields and throws when that
 * is null, asking for the report to be run first.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.dlgDatenschutzLöschen;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.Datenschutz.Kontrollliste
{
    public class KontrollisteTask : BaseAbrechnungTask
   {
      protected override string GetFileName()
      {
         return "Kontrolliste.bin";
      }

      [NotNull]
      public List<Master> GetData([NotNull] List<AdresseModel> data)
      {
         List<Master> data_;
         using (Database db = DatabaseFactory.CreateDatabase())
         {
            db.Open();
            data_ = GetData_(db, data);
            SaveData(data_);
         }

         return data_;
      }


      [NotNull]
      public List<Master> GetTestData()
      {
         List<Master> data = (List<Master>)ReadData();
         if (data == null)
            throw new System.ApplicationException("Bitte erst einmal den Report 'Kontrolliste' ausführen!");

         return data;
      }

      [NotNull]
      private List<Master> GetData_(Database db, [NotNull] List<AdresseModel> data)
      {
         List<Master> data_ = new List<Master>();

         // Verwalter
         Lib.Model.Verwalter verwalter_ = new VerwalterManager(db).SelectById();
         Lib.Model.Bankkonto bankkonto = new BankkontenManager(db).SelectVerwalterBankkonto();
         Verwalter verwalter = new Verwalter(verwalter_, bankkonto);

         Master master = new Master();
         master.Verwalter = verwalter;

         // The Master is added only when at least one row exists, so the result holds either no
         // Master or exactly one.
         List<Slave> slaves = GetSlaves(data);
         if (slaves.Count > 0)
         {
            master.Slave = slaves;
            data_.Add(master);
         }

         return data_;
      }

      [NotNull]
      private List<Slave> GetSlaves([NotNull] List<AdresseModel> data)
      {
         List<Slave> slaves = new List<Slave>();

         foreach (var x in data.Where(x => x != null))
         {
            // An address is skipped only when its own IstAusgewählt equals false and none of its
            // non-null contracts is selected; otherwise it yields a header row whose Typ stays 0.
            if (!(x.IstAusgewählt == false && !x.Verträge.Exists(v => v != null && v.IstAusgewählt == true)))
            {
               Slave adresse = new Slave() { Bezeichnung = x.Bezeichnung };
               slaves.Add(adresse);

               // Example: a selected address A with a selected tenant contract c1 and an
               // unselected contract c2 gives the rows A (Typ 0), "Adresse" (Typ 1) and "Mieter"
               // c1 (Typ 1).
               if (x.IstAusgewählt == true)
               {
                  Slave schlüsselSlave = new Slave() { Bezeichnung = "Adresse", Text = "---''---", Typ = 1 };
                  slaves.Add(schlüsselSlave);
               }

               foreach (var vertrag in x.Verträge)
               {
                  if (vertrag.IstAusgewählt == true)
                  {
                     string typ = vertrag.IstMieter ? "Mieter" : "Eigentümer";
                     Slave vertragsSlave = new Slave() { Bezeichnung = typ, Text = vertrag.Bezeichnung, Typ = 1 };
                     slaves.Add(vertragsSlave);
                  }
               }
            }
         }

         return slaves;
      }
   }

   [System.Serializable]
   public class Master
   {
      public Verwalter Verwalter { get; set; }
      public List<Slave> Slave { get; set; }
   }

   [System.Serializable]
   public class Slave
   {
      public int Typ { get; set; }
      public string Bezeichnung { get; set; }
      public string Text { get; set; }
   }
}
