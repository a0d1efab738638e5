/*
 * Bundles a building's main account and up to two reserve accounts, as assembled by
 * TaskHelper.GetGebäudeKonten. Each null account is replaced by a new empty Model.Bankkonto, so
 * consumers never see null.
 */
using Lib.Model;

namespace Lib.Reports.Serienbriefe
{
   public class Gebäudekonten
   {
      public Gebäudekonten(int gebäudeId, Model.Bankkonto hauptKonto, Model.Bankkonto rücklage1, Model.Bankkonto rücklage2)
      {
         GebäudeId = gebäudeId;
         Hauptkonto = hauptKonto ?? new Model.Bankkonto();
         Rücklage1 = rücklage1 ?? new Model.Bankkonto();
         Rücklage2 = rücklage2 ?? new Model.Bankkonto();
      }

      public int GebäudeId { get; }
      public Model.Bankkonto Hauptkonto { get; }
      public Model.Bankkonto Rücklage1 { get; }
      public Model.Bankkonto Rücklage2 { get; }
   }
}
