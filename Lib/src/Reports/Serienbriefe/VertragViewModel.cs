/*
 * Presents a tenant or owner contract in mail-merge lists by passing its name, address, period and
 * apartment fields through from the wrapped IVertrag, read live on each access. The two ToList
 * overloads wrap each non-null Mieters.Slave or Eigentümers.Slave, both of which are accepted as
 * IVertrag.
 */
using Lib.Annotations;
using Lib.Reports.Serienbriefe.Eigentümers;
using Lib.Reports.Serienbriefe.Mieters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lib.Reports.Serienbriefe
{
   public class VertragViewModel : INotifyPropertyChanged
   {
      public VertragViewModel([NotNull] IVertrag vertrag)
      {
         Vertrag = vertrag;
      }

      [NotNull]
      public IVertrag Vertrag { get; }
      public string Firma => Vertrag.Firma;
      public string Nachname => Vertrag.Nachname;
      public string Vorname => Vertrag.Vorname;
      public string Straße => Vertrag.Straße;
      public string Plz => Vertrag.Plz;
      public string Ort => Vertrag.Ort;
      public DateTime Von => Vertrag.Von;
      /// <summary>
      /// The sentinel end date compared here is reported as null, so it shows as no end date. Any
      /// other value passes through unchanged.
      /// </summary>
      public DateTime? Bis => Vertrag.Bis != new DateTime(3000, 12, 31) ? Vertrag.Bis : null;
      public string Gebäude => Vertrag.GebäudeBezeichnung;
      public string Wohnung => Vertrag.WohnungBezeichnung;

      [NotNull]
      public static List<VertragViewModel> ToList([NotNull] List<Mieters.Slave> list)
      {
         var result = new List<VertragViewModel>();
         foreach (Mieters.Slave mieter in list.Where(x => x != null))
         {
            result.Add(new VertragViewModel(mieter));
         }
         return result;
      }

      [NotNull]
      public static List<VertragViewModel> ToList([NotNull] List<Eigentümers.Slave> list)
      {
         var result = new List<VertragViewModel>();
         foreach (Eigentümers.Slave mieter in list.Where(x => x != null))
         {
            result.Add(new VertragViewModel(mieter));
         }
         return result;
      }

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
      #endregion
   }
}
