/*
 * Turns one filter setting into a magnitude curve in dB over a set of frequencies, clamped to a
 * display window. Filters_freqz is the entry point. For the Bessel, Butterworth and Linkwitz-Riley
 * types it takes the order from q and has Bessels, Butters or Linkwitzs fill a 5-row table of
 * biquads, each row holding b0, b1, b2, a0, a1, a2. Every other type gets one biquad from Eq. The
 * table is then evaluated by freqz, Freqz2 or Freqz; each takes every section's magnitude from
 * Iirfreqz, multiplies the sections together, converts to 20·log10 and clamps. Freqz2 also
 * rewrites the caller's frequency array with log-spaced points, so callers of the crossover types
 * must read f back after the call.
 */
using System;
using static System.Collections.Specialized.BitVector32;
using System.Runtime.Intrinsics;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Reflection.PortableExecutable;
using System.Numerics;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.Views
{
    /// <summary>
    /// Holds no state: every call allocates its own coefficient table and work arrays, so calls
    /// share no data.
    /// </summary>
    public static class Filters
    {
        /// <summary>
        /// BqBessel, BqButterworth and BqLinkwitzRiley are built from poles, with the order taken
        /// from FilterT.q. BqEqHpf6 is routed through the Butterworth builder as a first-order high
        /// pass. All remaining values produce a single biquad in Eq.
        /// </summary>
        public enum FilterType
        {
            BqBessel,
            BqButterworth,
            BqLinkwitzRiley,
            BqEqLpf,
            BqEqHpf,
            BqEqBpfPq,
            BqEqBpfZero,
            BqEqNotch,
            BqEqApf,
            BqEqPeakingEq,
            BqEqLowshelf,
            BqEqHighshelf,
            BqEqLowshelf6,
            BqEqLowshelf12,
            BqEqHighshelf6,
            BqEqHighshelf12,
            BqEqLpf6,
            BqEqLpf12,
            BqEqHpf6,
            BqEqHpf12,
            BqEqApf12,
        }
        /// <summary>
        /// Chooses low or high pass for the Bessel, Butterworth and Linkwitz-Riley builders; the Eq
        /// types do not read it.
        /// </summary>
        public enum TbqType
        {
            BqHighPass, BqLowPass,
        }
        /// <summary>
        /// Sequential with Pack = 4 keeps the fields in declaration order and caps alignment at 4
        /// bytes, so the double fields sit on 4-byte rather than 8-byte boundaries.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
        public struct FilterT
        {
            public FilterType filter_type;
            public TbqType bandType;
            /// <summary>
            /// Corner or centre frequency in Hz; the pole builders divide it by fs in double
            /// arithmetic.
            /// </summary>
            public int freq;
            /// <summary>
            /// Read two ways: the pole builders truncate it to an integer order, so 4.9 becomes 4,
            /// while Eq uses it as the quality factor in alpha = sin(w0)/(2q).
            /// </summary>
            public double q;
            /// <summary>
            /// Sample rate in Hz, used by the pole builders and by every response routine to map Hz
            /// onto the unit circle.
            /// </summary>
            public int fs;
            /// <summary>
            /// smpl is the number of points evaluated, so f and gain need at least that many
            /// entries. gain is in dB: the shelf and peaking types build it into their
            /// coefficients, and every other type adds it afterwards as a flat offset.
            /// </summary>
            public int smpl; public double gain;
        }

        /// <summary>
        /// 频率响应计算
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="f"></param>
        /// <param name="gain"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public static int Filters_freqz(
            ref FilterT filter,
          double[] f,
          double[] gain,
          double max, double min)
        {
            // Every builder writes rows from 0 upward into this fixed 5-by-6 table. The response
            // routines read only the first section rows, so rows a builder leaves at zero are
            // never evaluated.
            double[,] sos = new double[5, 6];
            int section = 4;

            // The cast truncates toward zero, so q = 3.7 gives order 3.
            int p = (int)filter.q;//阶数

            if (filter.filter_type == FilterType.BqBessel)//贝塞尔低通高通
            {
                // Bessels returns (p + 1) / 2 sections. For example, order 5 gives 3: one
                // first-order row plus two second-order rows.
                section = Bessels(p, filter.freq, filter.fs, filter.bandType, sos, filter.gain);//4可调整增加改变相位文件增加节点带来问题，sections长度最小为4
            }
            else if (filter.filter_type == FilterType.BqButterworth || filter.filter_type == FilterType.BqEqHpf6)//巴特沃斯低通高通（EqHpf6可以直接返回等于6db低通高通合并一个函数可以优化代码体积）
            {
                // BqEqHpf6 is forced to a first-order high pass, so Butters yields one first-order
                // row. Because filter is passed by ref, the caller's bandType is also left set to
                // BqHighPass.
                if (filter.filter_type == FilterType.BqEqHpf6)
                {
                    p = 1;
                    filter.bandType = TbqType.BqHighPass;
                }
                section = Butters(p, filter.freq, filter.fs, filter.bandType, sos, filter.gain);//底层硬件需要增加4节级联（之后节点为0）
            }
            else if (filter.filter_type == FilterType.BqLinkwitzRiley)//正序低音-斜率6/12/18/24/30db
            {
                // Only even orders are accepted, since p & 1 is 0 for 2, 4, 6 and so on; each
                // Linkwitz-Riley section then covers two orders.
                if ((p & 1) != 1)
                {
                    section = Linkwitzs(p, filter.freq, filter.fs, filter.bandType, sos, filter.gain);//底层硬件需要增加5节级联
                }
                else
                {
                    // Odd orders return -1 before any response is computed, so f and gain keep
                    // whatever they held.
                    return -1;
                }
            }
            else
            {//传入信息直接生成对应的节点信息
                // Eq always returns 1, so only row 0 is evaluated for these types.
                section = Eq(filter.filter_type, filter.freq, filter.gain, filter.q, filter.fs, sos);//EQ1 section = 1
            }
            // A zero count skips evaluation, leaving gain untouched and making the method return
            // 0. For example, an even Linkwitz-Riley order of 0 makes Linkwitzs write nothing and
            // return 0.
            if (section > 0)
            {
                // The shelf and peaking types already carry the gain in their coefficients through
                // A, so they go to freqz, which adds no offset.
                if (filter.filter_type == FilterType.BqEqLowshelf || filter.filter_type == FilterType.BqEqHighshelf || filter.filter_type == FilterType.BqEqLowshelf6 ||
                     filter.filter_type == FilterType.BqEqLowshelf12 || filter.filter_type == FilterType.BqEqHighshelf6 || filter.filter_type == FilterType.BqEqHighshelf12 ||
                     filter.filter_type == FilterType.BqEqPeakingEq)
                {//搁板滤波感觉缺少乘以参考gain
                    freqz(sos, section, filter.smpl, filter.fs, f, gain, max, min);
                }
                else if (filter.filter_type == FilterType.BqBessel || filter.filter_type == FilterType.BqButterworth || filter.filter_type == FilterType.BqLinkwitzRiley)
                {//高通低通滤波
                    // The crossover rows are built without filter.gain, so it is added afterwards
                    // as a flat dB offset; Freqz2 also overwrites f with its own log-spaced grid.
                    Freqz2(sos, section, filter.smpl, filter.fs, f, gain, filter.gain, max, min);
                }
                else//Q值原因
                {
                    // The pass, band-pass, notch and all-pass types, plus BqEqHpf6, use the
                    // caller's f unchanged and add filter.gain as an offset in dB.
                    Freqz(sos, section, filter.smpl, filter.fs, f, gain, filter.gain, max, min);
                }
            }
            // Returns the number of biquad sections evaluated, or 0 when none were.
            return section;


        }
        /// <summary>
        /// 搁板和峰值滤波器的频率响应（不叠加增益）
        /// </summary>
        public static void freqz(double[,] sos, int section, int n, int fs, double[] f, double[] gain, double max, double min)
        {
            // Uses the caller's frequency grid as given and adds no gain offset; Freqz below is
            // identical apart from adding g.
            int i;
            double[] digital_output = new double[3];
            double[] digital_input = new double[3];
            double[] w = new double[n];
            double[] m1 = new double[n];

            for (i = 0; i < n; ++i)
            {
                // Only cos(2πf/fs) is stored, because Iirfreqz needs nothing but the cosine. For
                // example, f = 1000 and fs = 48000 give cos(0.1309) ≈ 0.9914.
                w[i] = Math.Cos(2 * Math.PI * f[i] / (fs));
            }
            // The first section writes straight into gain, so gain needs no initialisation; later
            // sections go into m1 and are multiplied in.
            digital_input[0] = sos[0, 0];
            digital_input[1] = sos[0, 1];
            digital_input[2] = sos[0, 2];
            digital_output[0] = sos[0, 3];
            digital_output[1] = sos[0, 4];
            digital_output[2] = sos[0, 5];
            Iirfreqz(digital_input, digital_output, n, w, gain);

            for (i = 1; i < section; ++i)
            {
                digital_input[0] = sos[i, 0];
                digital_input[1] = sos[i, 1];
                digital_input[2] = sos[i, 2];
                digital_output[0] = sos[i, 3];
                digital_output[1] = sos[i, 4];
                digital_output[2] = sos[i, 5];
                Iirfreqz(digital_input, digital_output, n, w, m1);
                for (int j = 0; j < n; ++j)
                {
                    // Multiplying the linear magnitudes of cascaded sections is the same as adding
                    // their dB values.
                    gain[j] *= m1[j];
                }

            }
            for (i = 0; i < n; ++i)
            {
                // A magnitude of 0 gives -Infinity, which the next test clamps to min. A NaN
                // magnitude fails both tests and is left as NaN.
                gain[i] = 20 * Math.Log10(gain[i]);

                if (gain[i] < min)
                {
                    gain[i] = min;
                }
                else if (gain[i] > max)
                {
                    gain[i] = max;
                }
            }
        }
        /// <summary>
        /// Builds bilinear-transform biquads for a Bessel low or high pass of order n from the
        /// fixed pole tables below. Poles are stored unscaled, with real parts in pr and imaginary
        /// parts in pi_arr. Instead of scaling the poles, the prewarped corner wc is multiplied
        /// (low pass) or divided (high pass) by c_arr[n - 1]. Odd orders put the real pole pr[0]
        /// into a first-order row 0, then conjugate pairs fill the following rows.
        /// </summary>
        private static int Bessels(int n, int fc, int fs, TbqType type, double[,] sos, double g = 0)
        {
            int i;
            double a0;
            /**确定滤波器的实际计算次数
             * 直接传递
             * 巴特沃斯低通生成IIR调用。。。。。
             * **/
            int section = (n + 1) / 2;//使用整数运算（(n + 1) / 2），确保在n为奇数时能够向上取整
            if (n < 1)
            {
                return 0;
            }

            double pi = Math.PI;
            // The prewarped corner is tan(π·fc/fs). For example, fc = 1000 and fs = 48000 give
            // tan(0.06545) ≈ 0.0655.
            double wc = Math.Tan(2 * pi * fc / fs / 2);//截止频率
            double[] pr = new double[8];  // 假设8个极点，对应阶数
            double[] pi_arr = new double[8];
            // Holds one scale per order, indexed by n - 1.
            double[] c_arr = { 1,1.272, 1.413, 1.533, 1.613, 1.735, 1.804, 1.956 };
            int pos = 0;  // 系数数组索引

            // Tables exist for orders 1 to 8. Complex poles sit as conjugate pairs at adjacent
            // indices, so the loops below take them two at a time.
            if (n == 1)
            {
                pr[0] = -1.0;
                pi_arr[0] = 0.0;
            }
            else if (n == 2)
            {
                pr[0] = -0.8660254037844386;
                pi_arr[0] = 0.5;
                pr[1] = -0.8660254037844386;
                pi_arr[1] = -0.5;
            }
            else if (n == 3)
            {
                pr[0] = -0.9416000265332067;
                pi_arr[0] = 0.0;
                pr[1] = -0.7456403858480767;
                pi_arr[1] = -0.7113666249728353;
                pr[2] = -0.7456403858480767;
                pi_arr[2] = 0.7113666249728353;
            }
            else if (n == 4)
            {
                pr[0] = -0.6572111716718829;
                pi_arr[0] = -0.8301614350048734;
                pr[1] = -0.6572111716718829;
                pi_arr[1] = 0.8301614350048734;
                pr[2] = -0.904758796788245;
                pi_arr[2] = -0.27091873300387465;
                pr[3] = -0.904758796788245;
                pi_arr[3] = 0.27091873300387465;
            }
            else if (n == 5)
            {
                pr[0] = -0.9264420773877602;
                pi_arr[0] = 0.0;
                pr[1] = -0.8515536193688396;
                pi_arr[1] = -0.4427174639443327;
                pr[2] = -0.8515536193688396;
                pi_arr[2] = 0.4427174639443327;
                pr[3] = -0.5905759446119192;
                pi_arr[3] = -0.907206756457455;
                pr[4] = -0.5905759446119192;
                pi_arr[4] = 0.907206756457455;
            }
            else if (n == 6)
            {
                pr[0] = -0.9093906830472271;
                pi_arr[0] = -0.1856964396793047;
                pr[1] = -0.9093906830472271;
                pi_arr[1] = 0.1856964396793047;
                pr[2] = -0.7996541858328289;
                pi_arr[2] = -0.5621717346937318;
                pr[3] = -0.7996541858328289;
                pi_arr[3] = 0.5621717346937318;
                pr[4] = -0.5385526816693109;
                pi_arr[4] = -0.9616876881954277;
                pr[5] = -0.5385526816693109;
                pi_arr[5] = 0.9616876881954277;
            }
            else if (n == 7)
            {
                pr[0] = -0.919487155649029;
                pi_arr[0] = 0.0;
                pr[1] = -0.8800029341523374;
                pi_arr[1] = -0.32166527623077396;
                pr[2] = -0.8800029341523374;
                pi_arr[2] = 0.32166527623077396;
                pr[3] = -0.7527355434093215;
                pi_arr[3] = -0.650469630552255;
                pr[4] = -0.7527355434093215;
                pi_arr[4] = 0.650469630552255;
                pr[5] = -0.4966917256672317;
                pi_arr[5] = -1.0025085084544203;
                pr[6] = -0.4966917256672317;
                pi_arr[6] = 1.0025085084544203;
            }
            else if (n == 8)
            {
                pr[0] = -0.909683154665291;
                pi_arr[0] = -0.1412437976671423;
                pr[1] = -0.909683154665291;
                pi_arr[1] = 0.1412437976671423;
                pr[2] = -0.8473250802359334;
                pi_arr[2] = -0.4259017538272935;
                pr[3] = -0.8473250802359334;
                pi_arr[3] = 0.4259017538272935;
                pr[4] = -0.71113818084854;
                pi_arr[4] = -0.7186517314108402;
                pr[5] = -0.71113818084854;
                pi_arr[5] = 0.7186517314108402;
                pr[6] = -0.4621740412532122;
                pi_arr[6] = -1.034388681126901;
                pr[7] = -0.4621740412532122;
                pi_arr[7] = 1.034388681126901;
            }

            if (type == TbqType.BqHighPass)
            {
                wc = wc / (c_arr[n - 1]);
                if ((n & 1) == 1)
                {
                    // First-order high-pass row from the real pole pr[0]; its numerator 1, -1 puts
                    // a zero at DC.
                    a0 = wc - pr[0];
                    sos[pos, 0] = 1.0 / a0;
                    sos[pos, 1] = -1.0 / a0;
                    sos[pos, 2] = 0.0;
                    sos[pos, 3] = 1.0;
                    sos[pos, 4] = (pr[0] + wc) / a0;
                    sos[pos, 5] = 0.0;
                    // Setting pos to 1 makes the pair loop start at pole index 1 and write from
                    // row 1.
                    pos = 1;
                }

                for (i = pos; i < n; i += 2)
                {
                    // In a conjugate pair the imaginary parts have opposite signs, so bk2sq is the
                    // squared pole magnitude and akbk is twice the real part. For example, order 2
                    // gives bk2sq = 0.75 + 0.25 = 1 and akbk = -1.732.
                    double bk2sq = pr[i] * pr[i + 1] - pi_arr[i] * pi_arr[i + 1];
                    double akbk = pr[i] + pr[i + 1];
                    // All six values are divided by a0, so each row is stored with its leading
                    // denominator term normalised to 1.
                    a0 = (wc * wc) - akbk * wc + bk2sq;
                    // The numerator 1, -2, 1 scaled by 1/a0 places a double zero at DC, making the
                    // row a second-order high pass.
                    sos[pos, 0] = 1.0 / a0;             // b0
                    sos[pos, 1] = -2.0 / a0;            // b1
                    sos[pos, 2] = 1.0 / a0;             // b2
                    sos[pos, 3] = 1.0;                  // a0
                    sos[pos, 4] = (2.0 * (wc * wc) - 2.0 * bk2sq) / a0; // a1
                    sos[pos, 5] = ((wc * wc) + akbk * wc + bk2sq) / a0;  // a2
                    pos++;
                }
            }
            else if (type == TbqType.BqLowPass)
            {
                wc = wc * (c_arr[n - 1]);
                if ((n & 1) == 1)
                {
                    // First-order low-pass row; equal numerator terms wc, wc put a zero at
                    // Nyquist.
                    a0 = 1 - pr[0] * wc;
                    sos[pos, 0] = wc / a0;
                    sos[pos, 1] = wc / a0;
                    sos[pos, 2] = 0.0;
                    sos[pos, 3] = 1.0;
                    sos[pos, 4] = (-pr[0] * wc - 1) / a0;
                    sos[pos, 5] = 0.0;
                    pos = 1;
                }

                for (i = pos; i < n; i += 2)
                {
                    double bk2sq = pr[i] * pr[i + 1] - pi_arr[i] * pi_arr[i + 1];
                    double akbk = pr[i] + pr[i + 1];
                    a0 = 1 - akbk * wc + bk2sq * (wc * wc);
                    // The numerator wc², 2wc², wc² places a double zero at Nyquist, making the row
                    // a second-order low pass.
                    sos[pos, 0] = (wc * wc) / a0;            // b0
                    sos[pos, 1] = (2.0 * (wc * wc)) / a0;    // b1
                    sos[pos, 2] = (wc * wc) / a0;           // b2
                    sos[pos, 3] = 1.0;                      // a0
                    sos[pos, 4] = (2.0 * bk2sq * (wc * wc) - 2.0) / a0; // a1
                    sos[pos, 5] = (bk2sq * (wc * wc) + akbk * wc + 1.0) / a0; // a2
                    pos++;
                }
            }
            return section;
        }
        /// <summary>
        /// Builds a Butterworth low or high pass of order n as (n + 1) / 2 bilinear biquads. Poles
        /// are spread evenly over a half circle of radius wc at angles π(n + 2i + 1)/(2n). Pole i
        /// and pole n - i - 1 therefore form a conjugate pair, and for odd n the middle index is
        /// the real pole at -wc.
        /// </summary>
        private static int Butters(int n, int fc, int fs, TbqType type, double[,] sos, double g = 0)
        {
            int i;
            double a0, a1, b2;

            double pi = Math.PI;
            double wc = Math.Tan(2 * pi * fc / fs / 2);
            double[] pr = new double[8];
            double[] pi_arr = new double[8];
            // For example, n = 3 gives 2 rows: row 0 from poles 0 and 2, and row 1 from the real
            // pole 1.
            int nb = ((n + 1) / 2);
            for (i = 0; i < n; i++)
            {
                // For n = 2 the angles are 3π/4 and 5π/4, giving poles -0.707wc ± 0.707wc·j.
                double p = pi * ((n + 2 * i + 1)) / (2 * n);
                pr[i] = wc * Math.Cos(p);
                pi_arr[i] = wc * Math.Sin(p);
            }


            if (type == TbqType.BqLowPass)
            {

                for (i = 0; i < nb; i++)
                {
                    // This holds only at the middle index of an odd order, where the pole is real
                    // and a first-order row is written.
                    if (i == (n - i - 1))
                    {
                        a0 = 1 - pr[i];
                        sos[i, 0] = wc / a0;
                        sos[i, 1] = wc / a0;
                        sos[i, 2] = 0.0;
                        sos[i, 3] = 1.0;
                        sos[i, 4] = (-pr[i] - 1) / a0;
                        sos[i, 5] = 0.0;
                    }
                    else
                    {
                        // a1 holds the pair's product, here wc², and b2 holds their sum, twice the
                        // real part. For n = 2 this gives a1 = wc² and b2 = -1.414wc, so a0 = 1 +
                        // 1.414wc + wc².
                        a1 = pr[i] * pr[n - i - 1] - pi_arr[i] * pi_arr[n - i - 1];
                        b2 = pr[i] + pr[n - i - 1];
                        a0 = 1 - b2 + a1;
                        sos[i, 0] = (wc * wc) / a0;
                        sos[i, 1] = (2 * wc * wc) / a0;
                        sos[i, 2] = (wc * wc) / a0;
                        sos[i, 3] = 1.0;
                        sos[i, 4] = ((2 * a1) - 2) / a0;
                        sos[i, 5] = (a1 + b2 + 1) / a0;
                    }
                }
            }
            else if (type == TbqType.BqHighPass)
            {

                for (i = 0; i < nb; i++)
                {
                    if (i == (n - i - 1))
                    {
                        // Real-pole high-pass row; the numerator wc, -wc puts a zero at DC.
                        a0 = (wc * wc) - pr[i];
                        sos[i, 0] = wc / a0;
                        sos[i, 1] = -wc / a0;
                        sos[i, 2] = 0.0;
                        sos[i, 3] = 1.0;
                        sos[i, 4] = ((wc * wc) + pr[i]) / a0;
                        sos[i, 5] = 0.0;
                    }
                    else
                    {
                        a1 = pr[i] * pr[n - i - 1] - pi_arr[i] * pi_arr[n - i - 1];
                        b2 = pr[i] + pr[n - i - 1];
                        // The numerator wc², -2wc², wc² places a double zero at DC, and all six
                        // values are divided by this a0.
                        a0 = ((wc * wc) * (wc * wc)) - (b2 * (wc * wc)) + a1;
                        sos[i, 0] = (double)(wc * wc) / a0;
                        sos[i, 1] = (double)(-2 * wc * wc) / a0;
                        sos[i, 2] = (double)(wc * wc) / a0;
                        sos[i, 3] = 1.0;
                        sos[i, 4] = ((2 * (wc * wc) * (wc * wc)) - (2 * a1)) / a0;
                        sos[i, 5] = ((wc * wc) * (wc * wc) + b2 * (wc * wc) + a1) / a0;
                    }

                }
            }
            // Returns the row count, which the caller passes on as section.
            return nb;
        }

        /// <summary>
        /// EQ 计算会导致过度流失，高通低通，EP显示滤波器
        /// </summary>
        /// <param name="type"></param>
        /// <param name="f0"></param>
        /// <param name="g"></param>
        /// <param name="q"></param>
        /// <param name="fs1"></param>
        /// <param name="sos"></param>
        /// <returns></returns>
        private static int Eq(FilterType type, int f0, double g, double q, int fs1, double[,] sos)
        {
            // Builds one biquad into row 0 from the type, f0 in Hz, g in dB and q. The angle w0 is
            // taken against the sample rate fs1; for example, f0 = 1000 at 48000 Hz gives w0 ≈ 0.1309 rad.
            // Rows are stored with a0 not normalised to 1, which Iirfreqz handles because it
            // divides the full numerator magnitude by the full denominator magnitude.
            double fs = fs1;
            double A = 1.0;
            double w0 = 2.0 * Math.PI * f0 / fs;//双线性变换，双线性变化频率映射后关系使得高频的点分布更加密集


            // alpha sets the bandwidth. For example, w0 = 0.1309 and q = 0.707 give alpha ≈ 0.1305
            // / 1.414 ≈ 0.0923.
            double alpha = Math.Sin(w0) / (2 * q);//ω0通常对应于滤波器的中心频率，它决定了哪些频率成分会被加强（增益正值，ω0Q为正）或减弱（增益负值）、正数表示低通
            double b0, b1, b2, a0, a1, a2, aw;
            switch (type)//Q值的传递决定数学公式（基本都是直通函数，非特殊的只求高通，低通和最终的结果没有关系）
            {
                case FilterType.BqEqLpf:
                    {
                        // Second-order low pass: the numerator (1 - cos w0)/2 · (1, 2, 1) gives a
                        // double zero at Nyquist.
                        sos[0, 0] = (1.0 - Math.Cos(w0)) / 2.0;   // b0
                        sos[0, 1] = 1.0 - Math.Cos(w0);         // b1
                        sos[0, 2] = (1.0 - Math.Cos(w0)) / 2.0;   // b2
                        sos[0, 3] = 1.0 + alpha;                  // a0
                        sos[0, 4] = -2.0 * Math.Cos(w0);          // a1
                        sos[0, 5] = 1.0 - alpha;                  // a2
                        break;
                    }
                case FilterType.BqEqLpf6:
                    {
                        // One-pole low pass with alpha = T / (T + tau) and tau = 1/(2π·f0). For
                        // example, f0 = 1000 gives tau ≈ 159.2 µs, T ≈ 20.8 µs and alpha ≈ 0.116,
                        // so a1 ≈ -0.884.
                        double T = 1.0 / fs;
                        double tau = 1.0 / (2 * Math.PI * f0);

                        alpha = T / (T + tau);
                        b0 = alpha; b1 = 0.0; b2 = 0.0; a0 = 1.0; a1 = -(1.0 - alpha); a2 = 0.0;
                        sos[0, 0] = b0;
                        sos[0, 1] = b1;
                        sos[0, 2] = b2;
                        sos[0, 3] = a0;
                        sos[0, 4] = a1;
                        sos[0, 5] = a2;
                        break;
                    }
                case FilterType.BqEqLpf12:
                    {
                        // The (A + 1/A) term is multiplied by 0, so q = 1/√2 ≈ 0.7071 whatever g
                        // is. The row is then the BqEqLpf low pass at that Q.
                        A = Math.Pow(10, g * 0.025); q = 1.0 / Math.Sqrt((A + 1.0 / A) * (0) + 2); alpha = Math.Sin(w0) / (2.0 * q);
                        sos[0, 0] = (1.0 - Math.Cos(w0)) / 2.0;   // b0
                        sos[0, 1] = 1.0 - Math.Cos(w0);         // b1
                        sos[0, 2] = (1.0 - Math.Cos(w0)) / 2.0;   // b2
                        sos[0, 3] = 1.0 + alpha;                  // a0
                        sos[0, 4] = -2.0 * Math.Cos(w0);          // a1
                        sos[0, 5] = 1.0 - alpha;                  // a2
                        break;
                    }
                case FilterType.BqEqHpf:
                    // Second-order high pass: the numerator (1 + cos w0)/2 · (1, -2, 1) gives a
                    // double zero at DC.
                    sos[0, 0] = (1.0 + Math.Cos(w0)) / 2.0;   // b0
                    sos[0, 1] = -(1.0 + Math.Cos(w0));        // b1
                    sos[0, 2] = (1.0 + Math.Cos(w0)) / 2.0;   // b2
                    sos[0, 3] = 1.0 + alpha;                  // a0
                    sos[0, 4] = -2.0 * Math.Cos(w0);          // a1
                    sos[0, 5] = 1.0 - alpha;                  // a2
                    break;
                case FilterType.BqEqHpf6:
                    {
                        double T = 1.0 / fs;
                        double tau = 1.0 / (2 * Math.PI * f0);

                        // One-pole high pass with alpha = tau / (T + tau); the numerator (1 -
                        // alpha)(1 - z⁻¹) puts a zero at DC.
                        alpha = tau / (T + tau);
                        b0 = 1.0 - alpha; b1 = -(b0); b2 = 0.0; a0 = 1.0; a1 = -(1.0 - alpha); a2 = 0.0;
                        sos[0, 0] = b0;
                        sos[0, 1] = b1;
                        sos[0, 2] = b2;
                        sos[0, 3] = a0;
                        sos[0, 4] = a1;
                        sos[0, 5] = a2;
                        break;
                    }
                case FilterType.BqEqHpf12:
                    {
                        // As in BqEqLpf12, q is 1/√2 for any g, so the row is the BqEqHpf high
                        // pass at that Q.
                        A = Math.Pow(10, g * 0.025); q = 1.0 / Math.Sqrt((A + 1.0 / A) * (0) + 2); alpha = Math.Sin(w0) / (2.0 * q);
                        sos[0, 0] = (1.0 + Math.Cos(w0)) / 2.0;   // b0
                        sos[0, 1] = -(1.0 + Math.Cos(w0));        // b1
                        sos[0, 2] = (1.0 + Math.Cos(w0)) / 2.0;   // b2
                        sos[0, 3] = 1.0 + alpha;                  // a0
                        sos[0, 4] = -2.0 * Math.Cos(w0);          // a1
                        sos[0, 5] = 1.0 - alpha;                  // a2
                        break;
                    }
                case FilterType.BqEqBpfPq:
                    // Band-pass whose peak height follows Q; the numerator sin(w0)/2 · (1, 0, -1)
                    // has zeros at DC and Nyquist.
                    sos[0, 0] = Math.Sin(w0) / 2.0;   // b0
                    sos[0, 1] = 0.0;                  // b1
                    sos[0, 2] = -Math.Sin(w0) / 2.0;  // b2
                    sos[0, 3] = 1.0 + alpha;          // a0
                    sos[0, 4] = -2.0 * Math.Cos(w0);  // a1
                    sos[0, 5] = 1.0 - alpha;          // a2
                    break;
                case FilterType.BqEqBpfZero:
                    // Band-pass with numerator alpha · (1, 0, -1), which makes the peak at w0 0 dB
                    // for every Q.
                    sos[0, 0] = alpha;                 // b0
                    sos[0, 1] = 0.0;                  // b1
                    sos[0, 2] = -alpha;               // b2
                    sos[0, 3] = 1.0 + alpha;          // a0
                    sos[0, 4] = -2.0 * Math.Cos(w0);  // a1
                    sos[0, 5] = 1.0 - alpha;          // a2
                    break;
                case FilterType.BqEqNotch:
                    // The numerator zeros sit on the unit circle at w0, so the magnitude at
                    // exactly f0 is 0, which becomes -Infinity dB and is then clamped to min.
                    sos[0, 0] = 1.0;                  // b0
                    sos[0, 1] = -2.0 * Math.Cos(w0); // b1
                    sos[0, 2] = 1.0;                  // b2
                    sos[0, 3] = 1.0 + alpha;          // a0
                    sos[0, 4] = -2.0 * Math.Cos(w0); // a1
                    sos[0, 5] = 1.0 - alpha;          // a2
                    break;
                case FilterType.BqEqApf:
                    // First-order all-pass: the numerator (aw, 1) mirrors the denominator (1, aw),
                    // so the magnitude is 1 (0 dB) at every frequency and only the g offset moves
                    // the curve.
                    aw = (Math.Tan(Math.PI * f0 / fs) - 1.0) / (Math.Tan(Math.PI * f0 / fs) + 1.0);
                    sos[0, 0] = aw;       // b0
                    sos[0, 1] = 1.0;      // b1
                    sos[0, 2] = 0.0;      // b2
                    sos[0, 3] = 1.0;      // a0
                    sos[0, 4] = aw;       // a1
                    sos[0, 5] = 0.0;      // a2
                    break;
                case FilterType.BqEqApf12:
                    // Second-order all-pass: the numerator is the denominator in reverse order, so
                    // the magnitude is 1 everywhere and only g moves the curve.
                    sos[0, 0] = 1.0 - alpha;          // b0
                    sos[0, 1] = -2.0 * Math.Cos(w0); // b1
                    sos[0, 2] = 1.0 + alpha;          // b2
                    sos[0, 3] = 1.0 + alpha;          // a0
                    sos[0, 4] = -2.0 * Math.Cos(w0); // a1
                    sos[0, 5] = 1.0 - alpha;          // a2
                    break;
                case FilterType.BqEqPeakingEq://Q值影响我不明白，之前计算SOS爆了
                    {
                        // A = 10^(g/40); for example, g = 6 gives A ≈ 1.4125. The numerator scales
                        // alpha by A and the denominator divides it by A, giving A² (g dB) at f0
                        // and 0 dB far from it.
                        A = Math.Pow(10, g * 0.025);
                        sos[0, 0] = 1.0 + alpha * A;  // b0
                        sos[0, 1] = -2.0 * Math.Cos(w0); // b1
                        sos[0, 2] = 1.0 - alpha * A;  // b2
                        sos[0, 3] = 1.0 + alpha / A;  // a0
                        sos[0, 4] = -2.0 * Math.Cos(w0); // a1
                        sos[0, 5] = 1.0 - alpha / A;  // a2 
                        break;
                    }
                case FilterType.BqEqLowshelf:
                    {
                        // Low shelf: the ratio at DC reduces to A², so the curve sits at g dB
                        // below the corner and 0 dB well above it.
                        A = Math.Pow(10, g * 0.025);
                        double cosw0 = Math.Cos(w0);
                        double sqrtA = Math.Sqrt(A);
                        sos[0, 0] = A * ((A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = 2 * A * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = -2 * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                case FilterType.BqEqLowshelf6:
                    {
                        // The (A + 1/A) term is multiplied by 0, so q is 1/√2 for any g.
                        double cosw0, sqrtA; A = Math.Pow(10, g * 0.025);
                        q = 1.0 / Math.Sqrt((A + 1.0 / A) * (0) + 2);
                        alpha = Math.Sin(w0) / (2.0 * q);

                        cosw0 = Math.Cos(w0);
                        sqrtA = Math.Sqrt(A);
                        sos[0, 0] = A * ((A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = 2 * A * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = -2 * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                case FilterType.BqEqLowshelf12:
                    {
                        double cosw0, sqrtA;
                        // Here q = 1/√(2 - 0.5(A + 1/A)): g = 0 gives q = 1 and g = 6 gives q ≈
                        // 1.03. Once |g| passes about 22.9 dB the root's argument is negative, so
                        // q, alpha and the whole row become NaN.
                        A = Math.Pow(10, g * 0.025); q = 1.0 / Math.Sqrt((A + 1.0 / A) * (-0.5) + 2); alpha = Math.Sin(w0) / (2.0 * q);
                        cosw0 = Math.Cos(w0);
                        sqrtA = Math.Sqrt(A);
                        sos[0, 0] = A * ((A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = 2 * A * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = -2 * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                case FilterType.BqEqHighshelf:
                    {
                        A = Math.Pow(10, g * 0.025);
                        double cosw0 = Math.Cos(w0);
                        double sqrtA = Math.Sqrt(A);

                        // High shelf: the mirror of the low shelf, reaching g dB towards Nyquist
                        // and 0 dB at DC.
                        sos[0, 0] = A * ((A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = -2 * A * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = 2 * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                case FilterType.BqEqHighshelf6:
                    {
                        A = Math.Pow(10, g * 0.025);
                        // As for BqEqLowshelf6, q is 1/√2 for any g.
                        q = 1.0 / Math.Sqrt((A + 1.0 / A) * (0) + 2);
                        alpha = Math.Sin(w0) / (2.0 * q);

                        double cosw0 = Math.Cos(w0);
                        double sqrtA = Math.Sqrt(A);

                        A = Math.Pow(10, g * 0.025);
                        sos[0, 0] = A * ((A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = -2 * A * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = 2 * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                case FilterType.BqEqHighshelf12:
                    {
                        double cosw0, sqrtA;
                        // The same Q rule as BqEqLowshelf12, including NaN once |g| exceeds about
                        // 22.9 dB.
                        A = Math.Pow(10, g * 0.025); q = 1.0 / Math.Sqrt((A + 1.0 / A) * (-0.5) + 2); alpha = Math.Sin(w0) / (2.0 * q);
                        cosw0 = Math.Cos(w0);
                        sqrtA = Math.Sqrt(A);
                        A = Math.Pow(10, g * 0.025);
                        sos[0, 0] = A * ((A + 1) + (A - 1) * cosw0 + 2 * sqrtA * alpha);
                        sos[0, 1] = -2 * A * ((A - 1) + (A + 1) * cosw0);
                        sos[0, 2] = A * ((A + 1) + (A - 1) * cosw0 - 2 * sqrtA * alpha);
                        sos[0, 3] = (A + 1) - (A - 1) * cosw0 + 2 * sqrtA * alpha;
                        sos[0, 4] = 2 * ((A - 1) - (A + 1) * cosw0);
                        sos[0, 5] = (A + 1) - (A - 1) * cosw0 - 2 * sqrtA * alpha;
                        break;
                    }
                // A value with no case leaves row 0 as allocated, all zeros.
                default:
                    break;
            }

            // These types always produce one section.
            return 1;

        }
        /// <summary>
        /// freqz，用于高通低通滤波器
        /// </summary>
        /// <param name="sos"></param>
        /// <param name="section"></param>
        /// <param name="n"></param>
        /// <param name="fs"></param>
        /// <param name="f"></param>
        /// <param name="gain"></param>
        /// <param name="g"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        private static void Freqz2(double[,] sos, int section, int n, int fs, double[] f, double[] gain, double g = 0, double max = 18, double min = -18)
        {
            // Ignores the caller's frequencies and writes a log-spaced grid into f starting at 10
            // Hz; dx splits the decades between 10 Hz and fs/2 into n equal steps.
            int i;
            double[] digital_output = new double[3];
            double[] digital_input = new double[3];
            double[] w = new double[n];
            double[] m1 = new double[n];
            // fs / 2 is integer division before the cast. For example, fs = 48000 and n = 100 give
            // dx = (4.380 - 1) / 100 ≈ 0.0338.
            double dx = (Math.Log10((double)(fs / 2)) - Math.Log10((double)10)) / n;
            for (i = 0; i < n; ++i)
            {
                // f[0] is always 10 Hz. Because i stops at n - 1, the last point falls one step
                // short of fs/2, about 22.2 kHz for the numbers above.
                f[i] = Math.Pow(10, (1 + i * dx));
                w[i] = Math.Cos(2 * Math.PI * f[i] / (fs));
            }
            digital_input[0] = sos[0, 0];
            digital_input[1] = sos[0, 1];
            digital_input[2] = sos[0, 2];
            digital_output[0] = sos[0, 3];
            digital_output[1] = sos[0, 4];
            digital_output[2] = sos[0, 5];
            // The first section seeds gain directly; the loop below multiplies in each further
            // section.
            Iirfreqz(digital_input, digital_output, n, w, gain);

            for (i = 1; i < section; ++i)
            {
                digital_input[0] = sos[i, 0];
                digital_input[1] = sos[i, 1];
                digital_input[2] = sos[i, 2];
                digital_output[0] = sos[i, 3];
                digital_output[1] = sos[i, 4];
                digital_output[2] = sos[i, 5];
                Iirfreqz(digital_input, digital_output, n, w, m1);
                for (int j = 0; j < n; ++j)
                {
                    gain[j] *= m1[j];
                }

            }
            for (i = 0; i < n; ++i)
            {
                gain[i] = 20 * Math.Log10(gain[i]);
                // g is added after the dB conversion, shifting the whole curve; for example, -3 dB
                // with g = 2 becomes -1 dB.
                gain[i] += g;

                // The ±18 defaults apply only when a caller omits max and min; Filters_freqz
                // always passes its own.
                if (gain[i] < min)
                {
                    gain[i] = min;
                }
                else if (gain[i] > max)
                {
                    gain[i] = max;
                }
            }
        }
        /// <summary>
        /// Runs the same cascade, offset and clamp as Freqz2, but over the caller's f without
        /// rewriting it.
        /// </summary>
        private static void Freqz(double[,] sos, int section, int n, int fs, double[] f, double[] gain, double g = 0, double max = 18, double min = -18)
        {

            int i;
            double[] digital_output = new double[3];
            double[] digital_input = new double[3];
            double[] w = new double[n];
            double[] m1 = new double[n];

            for (i = 0; i < n; ++i)
            {
                w[i] = Math.Cos(2 * Math.PI * f[i] / (fs));
            }
            digital_input[0] = sos[0, 0];
            digital_input[1] = sos[0, 1];
            digital_input[2] = sos[0, 2];
            digital_output[0] = sos[0, 3];
            digital_output[1] = sos[0, 4];
            digital_output[2] = sos[0, 5];
            Iirfreqz(digital_input, digital_output, n, w, gain);

            for (i = 1; i < section; ++i)
            {
                digital_input[0] = sos[i, 0];
                digital_input[1] = sos[i, 1];
                digital_input[2] = sos[i, 2];
                digital_output[0] = sos[i, 3];
                digital_output[1] = sos[i, 4];
                digital_output[2] = sos[i, 5];
                Iirfreqz(digital_input, digital_output, n, w, m1);
                for (int j = 0; j < n; ++j)
                {
                    gain[j] *= m1[j];
                }

            }
            for (i = 0; i < n; ++i)
            {
                gain[i] = 20 * Math.Log10(gain[i]);
                gain[i] += g;

                if (gain[i] < min)
                {
                    gain[i] = min;
                }
                else if (gain[i] > max)
                {
                    gain[i] = max;
                }
            }
        }
        /// <summary>
        /// Fills m with each biquad's linear magnitude |B(e^jω)| / |A(e^jω)|, working from w[i] =
        /// cos ω without complex arithmetic.
        /// </summary>
        private static void Iirfreqz(
            double[] b,
            double[] a,
            int n,
            double[] w,
            double[] m)
        {
            for (int i = 0; i < n; i++)
            {
                // |b0 + b1·e^-jω + b2·e^-2jω|² expands to b0² + b1² + b2² + 2(b0b1 + b1b2)cos ω +
                // 2b0b2·cos 2ω, where cos 2ω = 2cos²ω - 1. At DC, where w = 1, this is (b0 + b1 +
                // b2)².
                double bb = b[0] * b[0] + b[1] * b[1] + b[2] * b[2] + 2 * b[0] * b[1] * w[i] + 2 * b[1] * b[2] * w[i] + 2 * b[0] * b[2] * (2 * w[i] * w[i] - 1);
                double bba = a[0] * a[0] + a[1] * a[1] + a[2] * a[2] + 2 * a[0] * a[1] * w[i] + 2 * a[1] * a[2] * w[i] + 2 * a[0] * a[2] * (2 * w[i] * w[i] - 1);
                // Both squared magnitudes sit in one ratio, so scaling b and a by the same factor
                // cancels.
                m[i] = Math.Sqrt(bb / bba);
            }
        }
        /// <summary>
        /// Builds an even-order Linkwitz-Riley low or high pass as n/2 second-order rows. The rows
        /// share the prewarped wc and differ only in the per-section coefficient pr[i], which
        /// enters a0 as +wc·pr[i] and a2 as -pr[i]·wc.
        /// </summary>
        private static int Linkwitzs(int n, int fc, int fs, TbqType type, double[,] sos, double g = 0)
        {

            int i;
            double a0;


            double pi = Math.PI;
            double wc = Math.Tan(2 * pi * fc / fs / 2);
            double[] pr = new double[5];
            // For example, n = 4 gives 2 rows and n = 6 gives 3.
            int nb = n / 2;

            // Tables cover n = 2, 4, 6, 8 and 10; any other even n leaves pr at 0.
            switch (n)
            {
                case 10:
                    pr[0] = 2.0;
                    pr[1] = 1.6129032258064517;
                    pr[2] = 0.6172839506172839;
                    pr[3] = 1.6129032258064517;
                    pr[4] = 0.6172839506172839;
                    break;
                case 8:
                    pr[0] = 1.8518518518518516;
                    pr[1] = 0.7462686567164178;
                    pr[2] = 1.8518518518518516;
                    pr[3] = 0.7462686567164178;
                    break;
                case 6:
                    pr[0] = 2;
                    pr[1] = 1.0;
                    pr[2] = 1.0;
                    break;
                case 4:
                    pr[0] = 1.4084507042253522;
                    pr[1] = 1.4084507042253522;
                    break;
                case 2:
                    // With pr[0] = 2, a0 = 1 + 2wc + wc² = (1 + wc)², the square of a first-order
                    // denominator.
                    pr[0] = 2;
                    break;
            }



            if (type == TbqType.BqLowPass)
            {

                for (i = 0; i < nb; i++)
                {
                    // The low-pass numerator wc², 2wc², wc² places a double zero at Nyquist, and
                    // all six values are divided by a0.
                    a0 = 1 + (wc * pr[i]) + wc * wc;
                    sos[i, 0] = (wc * wc) / a0;
                    sos[i, 1] = (2 * wc * wc) / a0;
                    sos[i, 2] = (wc * wc) / a0;
                    sos[i, 3] = 1.0;
                    sos[i, 4] = ((2 * wc * wc) - 2) / a0;
                    sos[i, 5] = ((wc * wc) - (pr[i] * wc) + 1) / a0;
                }
            }
            else if (type == TbqType.BqHighPass)
            {

                for (i = 0; i < nb; i++)
                {
                    a0 = 1 + (wc * pr[i]) + wc * wc;
                    // The high-pass numerator 1, -2, 1 places a double zero at DC. The denominator
                    // matches the low-pass branch, so both outputs of a crossover share the same
                    // poles.
                    sos[i, 0] = 1 / a0;
                    sos[i, 1] = -2 / a0;
                    sos[i, 2] = 1 / a0;
                    sos[i, 3] = 1.0;
                    sos[i, 4] = ((2 * wc * wc) - 2) / a0;
                    sos[i, 5] = ((wc * wc) - (pr[i] * wc) + 1) / a0;
                }
            }

            // Returns n / 2, the number of rows written.
            return nb;
        }
    }
}
