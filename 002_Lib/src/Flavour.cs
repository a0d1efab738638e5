namespace Lib
{
   /// <summary>
   /// Product edition. Settings fixes the active value through a compile-time constant.
   /// </summary>
   public enum Flavour
   {
      QuickImmo,
      TallatixImmobilienverwaltung,
      TallatixImmobilienverwaltungPlus
   }
}
