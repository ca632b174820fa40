/*
 * Plain settable filter values; nothing checks the ranges of frequency, gain or Q.
 */
namespace Solralia.Common.Models.EQ;
public class EqFilter
{
    public bool Enabled { get; set; }

    public int Frequency { get; set; }

    public double Gain { get; set; }

    public double QFactor { get; set; }
}
