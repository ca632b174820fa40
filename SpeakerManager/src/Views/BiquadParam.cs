/*
 * Holds the editable state of one equalizer filter band, including a two-entry QParam array whose
 * first entry has IsLeft set. Setting FilterType, including the constructor's initial 0,
 * recomputes CanChangeGain and CanChangeQ through DiagramBase, so those flags follow the current
 * type.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Media;
using SpeakerManager.Services;

namespace SpeakerManager.Views
{
    public class BiquadParam
    {
        private int filterType;

        public double Bandwidth;
        public bool Bypass;
        public bool CanChangeGain;
        public bool CanChangeQ;
        public double Freq = 1000;
        public double Gain;
        public double Meter;

        public int Index;
        public double Q = 2;
        public QvParam[] QParam;

        public Rect RectPoint;

        public BiquadParam()
        {
            Meter = 0;
            // Bandwidth copies Q's starting value of 2 once; later changes to Q do not update it.
            Bandwidth = Q;
            RectPoint = new Rect();
            QvParam qp = new QvParam
            {
                IsLeft = true
            };

            // Assigned through the property so the capability flags get computed.
            FilterType = 0;
            QParam = new[] { qp, new QvParam() };
        }

        public int FilterType
        {
            get => filterType;
            set
            {
                // Any int is cast to DspFilterType here without a range check.
                filterType = value;
                CanChangeGain = DiagramBase.IsVariableGain((DspFilterType)filterType);
                CanChangeQ = DiagramBase.IsVariableQ((DspFilterType)filterType);
            }
        }
        public class QvParam
        {
            public int Index;

            public bool IsLeft;
            public bool IsShow;
            public Rect RectPt;
        }
    }
}
