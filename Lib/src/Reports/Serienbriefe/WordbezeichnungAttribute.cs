/*
 * Attribute that carries an alternative Bezeichnung for a merge field, as used on Verwalter's
 * properties.
 */
using System;

namespace Lib.Reports.Serienbriefe
{
   public class WordbezeichnungAttribute : Attribute
   {
      public WordbezeichnungAttribute(string bezeichnung)
      {
         Bezeichnung = bezeichnung;
      }

      public string Bezeichnung { get; }
   }
}
