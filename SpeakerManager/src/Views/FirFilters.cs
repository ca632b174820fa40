/*
 * Computes a filter's frequency response for plotting. FirInit copies the coefficients into a
 * FiRcurveStr, whose constructor builds twiddle and bit-reversal tables. my_fft_calculator then
 * runs an in-place radix-2 FFT of length FftN with zero padding, and FirInit keeps the spectrum in
 * Real and Imag. Magnitude and MagnitudeAndPhase must follow FirInit. For each requested frequency
 * they blend the two nearest bins and write dB or scaled degrees into the object's log-axis
 * arrays.
 */
using System;

namespace SpeakerManager.Views;

public class FirFilters
{
    /// <summary>
    /// State for one response calculation: FFT tables, a copy of the coefficients, the requested
    /// frequencies and the outputs. Each output array has OutLen entries, taken from outVal's
    /// length and never from its contents.
    /// </summary>
    public class FiRcurveStr
    {
        public int InLen { get; set; }
        public int OutLen { get; set; }
        public int FftLen { get; set; }
        public int Exponent { get; set; }
        public double[] TwiddleCos { get; set; }
        public double[] TwiddleSin { get; set; }
        public int[] CalcuInd { get; set; }
        public double[] In { get; set; }
        public double[] LineFreq { get; set; }
        public double[] LogFreq { get; set; }
        public double[] MagnitudeLine { get; set; }
        public double[] PhaseWrapLine { get; set; }
        public double[] PhaseUnwrapLine { get; set; }
        public double[] MagnitudeLog { get; set; }
        public double[] PhaseWrapLog { get; set; }
        public double[] PhaseUnwrapLog { get; set; }
        public double[] Real { get; set; }
        public double[] Imag { get; set; }

        public FiRcurveStr(double[] inVal, double[] outVal, int fflen)
        {
            InLen = inVal.Length;
            OutLen = outVal.Length;
            FftLen = fflen;
            // Exponent ends as the smallest n with 2^n ≥ fflen, capped at 31. For 16384 that is
            // 14, the number of stages my_fft_calculator runs.
            Exponent = 0;
            // 计算FftLen是2的Exponent次幂
            while ((1 << Exponent) < fflen)
            {
                Exponent++;
                if (Exponent >= 31)
                {
                    break;
                }
            }
            int Half = (int)(fflen * 0.5);
            double phi = 0;

            // Radix-2 butterflies only need the angles 2πi/N for i below N/2, so each table holds
            // N/2 values, 8192 for N = 16384.
            TwiddleSin = new double[Half];
            TwiddleCos = new double[Half];

            for (int i = 0; i < Half; i++)
            {
                phi = 2.0 * Pi * i / fflen;
                TwiddleSin[i] = Math.Sin(phi);
            }

            for (int i = 0; i < Half; i++)
            {
                phi = 2.0 * Pi * i / FftN;
                TwiddleCos[i] = Math.Cos(phi);
            }


            int exponent = 0;
            int j;
            int k;

            CalcuInd = new int[FftN];

            exponent = 0;
            while ((1 << exponent) < FftN)
            {
                exponent++;
                if (exponent >= 31)
                {
                    break;
                }
            }

            // One less than the bit count is the top bit's index, so each index is mirrored over
            // log2(N) bits. For N = 8, 1 (001) becomes 4 (100) and 6 (110) becomes 3 (011).
            exponent--;
            for (int i = 0; i < FftN; i++)
            {
                k = 0;

                for (j = exponent; j >= 0; j--)
                {
                    k |= ((i >> j) & 1) << (exponent - j);
                }

                CalcuInd[i] = k;
            }

            LineFreq = new double[OutLen];
            In = new double[InLen];
            for (int i = 0; i < In.Length; i++)
            {
                In[i] = inVal[i];
            }

            LogFreq = new double[OutLen];

            MagnitudeLine = new double[OutLen];
            PhaseWrapLine = new double[OutLen];
            PhaseUnwrapLine = new double[OutLen];

            MagnitudeLog = new double[OutLen];
            PhaseWrapLog = new double[OutLen];
            PhaseUnwrapLog = new double[OutLen];
        }
    }

    private const double Pi = 3.14159265358979323846;
    private const double Fs = 48000;
    /// <summary>
    /// 2^14 points. The bin width is the sample rate divided by this: 48000 / 16384 ≈ 2.93 Hz.
    /// </summary>
    private const int FftN = 16384;
    private const int FirCurveMode = 1;


    // ReSharper disable once InconsistentNaming
    private static void my_fft_calculator(FiRcurveStr inst, ref double[] real, ref double[] imag)
    {
        var FftLen = inst.FftLen;
        int i, j, n;
        double[]? In = inst.In;
        int[]? CalcuInd = inst.CalcuInd;
        double[]? realHalf = inst.TwiddleCos;
        double[]? imagHalf = inst.TwiddleSin;
        int Exponent = inst.Exponent;
        int m = 0;
        int vs = 0;
        int NumStages = 0;
        int vp = 0;
        int ii = 0;
        double SumR = 0.0;
        double SumI = 0.0;

        // Loading in bit-reversed order lets the butterflies leave the spectrum in natural order.
        // Reversed indices at or past InLen read as zero, which pads the coefficients to FftLen.
        // Both arrays need at least FftLen slots.
        for (i = 0; i < inst.FftLen; i++)
        {
            if (CalcuInd[i] < inst.InLen)
            {
                real[i] = In[CalcuInd[i]];
            }
            else
            {
                real[i] = 0.0;
            }

            imag[i] = 0.0;
        }

        // Stage ii joins blocks of vs = 2^(ii−1) into blocks of 2·vs. NumStages counts the groups,
        // and stepping m by NumStages selects the angle 2πn/(2·vs). With N = 16384, stage 1 has
        // 8192 groups that all use m = 0, and the last stage has one group that uses every
        // twiddle.
        for (i = 0; i < Exponent; i++)
        {
            ii++;

            NumStages = 1 << (Exponent - ii);
            vp = 0;

            vs = 1 << (ii - 1);

            for (j = 0; j < NumStages; j++)
            {
                m = 0;

                for (n = 0; n < vs; n++)
                {
                    // Multiplies the upper element by cos − j·sin, the e^(−jθ) sign of a forward
                    // DFT, then overwrites the pair with their sum and difference.
                    SumR = real[vp + vs] * realHalf[m] + imag[vp + vs] * imagHalf[m];
                    SumI = imag[vp + vs] * realHalf[m] - real[vp + vs] * imagHalf[m];

                    real[vp + vs] = real[vp] - SumR;
                    imag[vp + vs] = imag[vp] - SumI;
                    real[vp] = real[vp] + SumR;
                    imag[vp] = imag[vp] + SumI;

                    vp++;
                    m += NumStages;
                }

                vp += vs;
            }
        }
    }

    public static FiRcurveStr FirInit(double[] inVal, double[] outVal, double[] inLogFreq)
    {
        FiRcurveStr obj = new FiRcurveStr(inVal, outVal, FftN);

        var LineFreq = obj.LineFreq;
        var LogFreq = obj.LogFreq;
        var MagnitudeLine = obj.MagnitudeLine;
        var PhaseWrapLine = obj.PhaseWrapLine;
        var PhaseUnwrapLine = obj.PhaseUnwrapLine;
        var MagnitudeLog = obj.MagnitudeLog;
        var PhaseWrapLog = obj.PhaseWrapLog;
        var PhaseUnwrapLog = obj.PhaseUnwrapLog;
        int OutLen = obj.OutLen;
        int FftLen = obj.FftLen;
        int i;

        double[] Real = new double[FftLen * 2];
        double[] Imag = new double[FftLen];
        double[] Output = new double[FftLen];


        /*
         * Do FFT and obtain real-part and imaginary-part of FFT after Zero-padding.
         */
        my_fft_calculator(obj, ref Real, ref Imag);


        /*
         * Create LineFreq and Linear-axis data to be plotted.
         */
        for (i = 0; i < OutLen; i++)
        {
            // Integer arithmetic gives whole hertz, from 20 at i = 0 to 20480 at the last index.
            // For example, with OutLen 1024 and i = 1: 20 + 20460/1023 = 40. OutLen must be at
            // least 2, and inLogFreq needs OutLen entries.
            LineFreq[i] = 20 + i * 20460 / (OutLen - 1);
            LogFreq[i] = inLogFreq[i];
        }


        obj.Real = Real;
        obj.Imag = Imag;

        return obj;
    }


    public static void Magnitude(FirFilters.FiRcurveStr fIRcurveStr, ref double[] ay, double fs = 48000)
    {
        var Magnitude = fIRcurveStr.MagnitudeLog;

        int i;
        double FreqUnit = (fs / FftN);
        for (i = 0; i < fIRcurveStr.OutLen; i++)
        {
            // With a 2.93 Hz bin, 1000 Hz gives 341.33, so bins 341 and 342 are blended with
            // weight 0.33 on the upper one. Frequencies must stay below FftN − 1 bins so that
            // FreqIndex + 1 is in range.
            var FreqIndex = (int)Math.Floor(fIRcurveStr.LogFreq[i] / FreqUnit);
            double fr = (fIRcurveStr.LogFreq[i] / FreqUnit) - FreqIndex;

            var mag = Math.Sqrt((fIRcurveStr.Real[FreqIndex] * fIRcurveStr.Real[FreqIndex]) +
                                        (fIRcurveStr.Imag[FreqIndex] * fIRcurveStr.Imag[FreqIndex]));
            var mag2 = Math.Sqrt((fIRcurveStr.Real[FreqIndex + 1] * fIRcurveStr.Real[FreqIndex + 1]) +
                                         (fIRcurveStr.Imag[FreqIndex + 1] * fIRcurveStr.Imag[FreqIndex + 1]));

            Magnitude[i] = mag + ((mag2 - mag) * fr);

            // Values under 1e-7 are clamped to −140 dB, so Log10 never sees zero.
            if (Magnitude[i] < 0.0000001)
            {
                Magnitude[i] = (20.0 * Math.Log10(0.0000001));
            }
            else
            {
                Magnitude[i] = (20.0 * Math.Log10(Magnitude[i]));
            }
        }

        // ay now points at the object's MagnitudeLog array, not at the array the caller passed.
        ay = Magnitude;
    }

    public static void MagnitudeAndPhase(FirFilters.FiRcurveStr fIRcurveStr, ref double[] ay, double fs = 48000)
    {
        var Phase = fIRcurveStr.PhaseWrapLog;
        int i;
        double FreqUnit = (fs / FftN);
        var rad2degFactor = 180 / Pi;

        for (i = 0; i < fIRcurveStr.OutLen; i++)
        {
            var FreqIndex = (int)Math.Floor(fIRcurveStr.LogFreq[i] / FreqUnit);
            double fr = (double)(fIRcurveStr.LogFreq[i] / FreqUnit) - FreqIndex;

            var ang = Math.Atan2(fIRcurveStr.Imag[FreqIndex], fIRcurveStr.Real[FreqIndex]) * rad2degFactor;
            var ang2 = Math.Atan2(fIRcurveStr.Imag[FreqIndex + 1], fIRcurveStr.Real[FreqIndex + 1]) *
                       rad2degFactor;

            // Atan2 angles converted to degrees span ±180. Dividing by 9 maps that to ±20, the
            // span of FirDiagram's left-axis labels.
            var dAng = ang2 - ang;
            if (dAng > 180) dAng -= 360; else if (dAng < -180) dAng += 360;
            var angI = ang + (dAng * fr);
            if (angI > 180) angI -= 360; else if (angI < -180) angI += 360;
            Phase[i] = angI / 9;
        }

        ay = Phase;
    }
}
