using DDBAC.Net;

namespace Lib.Hbci
{
  /// <summary>
  /// Holds the HBCI authentication of one contact across several orders, so a batch for the
  /// same contact authenticates only once.
  /// </summary>
  public class DdbacParameter
  {
    public IBACSecurity IbacSecurity { get; set; }

    /// <summary>
    /// CustomerSystemID of the contact that IbacSecurity belongs to.
    /// </summary>
    public string KontaktId { get; set; }
  }
}
