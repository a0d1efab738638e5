namespace Lib
{
   /// <summary>
   /// Product edition. Settings fixes the active value through a compile-time constant.
   /// Unknown 0 is the default. Values 1 to 2 and 3 to 6 form two product families.
   /// </summary>
   public enum Flavour
   {
      Unknown = 0,
      Jaltador = 1,
      JaltadorPlus = 2,

      QuickImmoDemo = 3,
      QuickImmoStart = 4,
      QuickImmo = 5,
      QuickImmoPlus = 6,

      Payroll = 7,

      TallatixImmobilienverwaltung = Jaltador,
      TallatixImmobilienverwaltungPlus = JaltadorPlus,
      Lxhv = Jaltador,
      LxhvPlus = JaltadorPlus,
      Plus = JaltadorPlus,
      qiPlus = QuickImmoPlus
   }
}
