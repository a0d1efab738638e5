/*
 * Plain serializable record of heating costs per building and cost account over a period.
 */
using System;

namespace Lib.Model;

[Serializable]
public class TmpHeizkosten
{
    public int GebäudeId { get; set; }

    public int UmlagekontoId { get; set; }

    public double Kosten { get; set; }

    public DateTime Von { get; set; }

    public DateTime Bis { get; set; }
}
