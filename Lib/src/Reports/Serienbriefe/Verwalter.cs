/*
 * Exposes the property manager's contact data and bank account as merge fields, returning empty
 * strings for null values. Wordbezeichnung and WordNotRelevant attributes tag individual fields.
 * Two letterhead properties combine several fields into multi-line text. The bank account is
 * mandatory and is checked in the constructor before it is wrapped.
 */
using Lib.Annotations;
using Lib.Model;
using System;
using System.ComponentModel;

namespace Lib.Reports.Serienbriefe
{
   public class Verwalter
   {
      [NotNull]
      public Bankkonto Bankkonto { get; }
      [NotNull]
      private readonly Model.Verwalter _verwalter;
      public Verwalter([NotNull] Model.Verwalter verwalter, Model.Bankkonto bankkonto)
      {
         _verwalter = verwalter;
         // A null account throws ApplicationException here, whereas Bankkonto's constructor on its
         // own would substitute an empty account.
         if(bankkonto == null)
            throw new ApplicationException("Verwalter-Bankkonto darf nicht null sein!");
         Bankkonto = new Bankkonto(bankkonto);
      }

      [Wordbezeichnung("Büro")]
      public string Firma => _verwalter.Firma ?? "";
      public string Vorname => _verwalter.Vorname ?? "";
      [Wordbezeichnung("Name")]
      public string Nachname => _verwalter.Nachname ?? "";
      [DisplayName("Straße")]
      public string Strasse => _verwalter.Strasse ?? "";
      [DisplayName("PLZ")]
      public string Plz => _verwalter.Plz ?? "";
      public string Ort => _verwalter.Ort ?? "";
      public string Telefon => _verwalter.Telefon ?? "";
      public string Mobilfunk => _verwalter.Mobilfunk ?? "";
      public string Telefax => _verwalter.Telefax ?? "";
      [DisplayName("EMail")]
      public string Email => _verwalter.Email ?? "";
      public string Steuernummer => _verwalter.Steuernummer ?? "";
      public string Website => _verwalter.Homepage ?? "";

      [DisplayName("GläubigerID")]
      public string GläubigerId => Bankkonto.Original.GläubigerId ?? "";

      [WordNotRelevant(true)]
      public string KopfLinks => Firma + Environment.NewLine + Vorname + " " + Nachname;

      [WordNotRelevant(true)]
      public string KopfRechts => $"{Strasse}{Environment.NewLine}{Plz} {Ort}{Environment.NewLine}{(String.IsNullOrEmpty(Telefon) ? " " : "Tel.:          " + Telefon)}{Environment.NewLine}{(String.IsNullOrEmpty(Telefax) ? " " : "Fax.:         " + Telefax)}{Environment.NewLine}{(String.IsNullOrEmpty(Email) ? " " : "E-Mail.:     " + Email)}{Environment.NewLine}{(string.IsNullOrEmpty(Mobilfunk) ? " " : "Mobiltel.:  " + Mobilfunk)}";
   }
}
