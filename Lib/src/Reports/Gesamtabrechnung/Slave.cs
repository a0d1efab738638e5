/*
 * One serializable settlement row tying owner Id, tenant, flat, settlement figures and cost
 * account together; ToString shows the account name.
 */
using System;

namespace Lib.Reports.Gesamtabrechnung
{
  [Serializable]
  public class Slave
  {
    public int EigentümerId { get; set; }
    public MieterRep? Mieter { get; set; }
    public Wohnung? Wohnung { get; set; }

    public AbrDaten? Abrechnungsdaten { get; set; }

    public Umlagekonto? Umlagekonto { get; set; }

    public override string ToString() => "Uml:" + Umlagekonto!.Bezeichnung;
  }
}
