/*
 * Pairs a building-to-address link (GebäudeAdresse) with the address it points to for display in
 * the building form. GetList builds these pairs by matching link AdresseId to address Id and sorts
 * them by address name. Role and remark edits write straight into the wrapped link object and
 * raise change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Model;

namespace Lib.ViewModels.frmGebäude
  {
    public class GebäudeAdresseViewModel : NotifyPropertyChange, IComparable<GebäudeAdresseViewModel>
      {
        #region Constructor

        public GebäudeAdresseViewModel(GebäudeAdresse gebäudeAdresse, Adresse adresse)
          {
            Original = gebäudeAdresse;
            Adresse = adresse;            
          }

        #endregion

        #region Methods

        public static List<GebäudeAdresseViewModel> GetList(List<Adresse> adressen, List<GebäudeAdresse> gebäudeAdressen)
          {
            var result = new List<GebäudeAdresseViewModel>();
            // This is an inner join: a link whose AdresseId matches no address gets no entry. An
            // address Id that occurs twice gives that link two entries.
            foreach (var item in gebäudeAdressen.Join(adressen, ga => ga.AdresseId, a => a.Id, (ga, a) => new {ga, a}))            
              {
                result.Add(new GebäudeAdresseViewModel(item.ga, item.a));
              }
            // Uses CompareTo, so the order is by address name under the current culture's rules.
            result.Sort();
            return result;
          }

        #endregion

        #region IComparable<GebäudeAdresseViewModel>

        public int CompareTo(GebäudeAdresseViewModel other)
          {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
          }

        #endregion IComparable<GebäudeAdresseViewModel>

        #region Properties

        public GebäudeAdresse Original { get; }
        
        public Adresse Adresse { get; }

        /// <summary>
        /// These read-only values pass through from the address and raise no notifications, since
        /// nothing here changes them.
        /// </summary>
        public string Bezeichnung => Adresse.Bezeichnung;
        public string Telefon1 => Adresse.Telefon1;
        public string Mobil1 => Adresse.Mobil1;
        public string Email1 => Adresse.Email1;
        
        public int RolleId
          {
            get => Original.RolleId;
            set
              {
                // Writes go straight into Original, so the link object itself carries the edit; a
                // notification is raised only when the value actually differs.
                if (value == Original.RolleId) return;
                Original.RolleId = value;
                OnPropertyChanged();
              }
          }
        
        public string Bemerkung
          {
            get => Original.Bemerkung;
            set
              {
                if (value == Original.Bemerkung) return;
                Original.Bemerkung = value;
                OnPropertyChanged();
              }
          }

        #endregion
      }
  }
