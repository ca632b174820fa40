/*
 * Models one high-pass or low-pass crossover section of an output channel. The constructor chooses
 * the item codes and default frequency by direction. Two handlers keep the user-facing FilterType
 * and Level in step with the single device code in XOverFilterType, converting in both directions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public partial class XOverModel : AudioModelBase,IDSPResettable
    {        
        [ObservableProperty] DSPParameter<bool> _enable;
        [ObservableProperty] int _filterType;
        [ObservableProperty] DSPParameter<double> _frequency;
        [ObservableProperty] DSPParameter<double> _gain;
        [ObservableProperty] XOverType _xOverType;
        [ObservableProperty] int _level = 1;
        [ObservableProperty] DSPParameter<int> _xOverFilterType;

        public XOverModel(int chn,XOverType xOverType, DspParamType dspParamType)
        {
            this.XOverType = xOverType;
            // High-pass starts at the bottom of the 20..20000 range and low-pass at the top, so a
            // new section passes the full band.
            var freq = this.XOverType == XOverType.HighPass ? 20 : 20000;
            var enableItem = this.XOverType == XOverType.HighPass ? OutputXOverItem.xover_enable2 : OutputXOverItem.xover_enable5;
            var freqItem = this.XOverType == XOverType.HighPass ? OutputXOverItem.xover_high_freq : OutputXOverItem.xover_low_freq;
            var typeItem = this.XOverType == XOverType.HighPass ? OutputXOverItem.xover_high_type : OutputXOverItem.xover_low_type;
            Enable = new DSPParameter<bool>(chn, false, dspParamType, (int)enableItem);
            Gain = new DSPParameter<double>(chn, 0, 0, 0, dspParamType, 7);
            // Offset 1 means a raw device value is divided by ten, so 2000 becomes 200.0.
            Frequency = new DSPParameter<double>(chn, 20000, 20, freq, dspParamType, (int)freqItem, offset: 1);           
            XOverFilterType = new DSPParameter<int>(chn, 19, 0, 0, dspParamType, (int)typeItem);
            XOverFilterType.PropertyChanged += XOverFilterType_PropertyChanged;
            this.PropertyChanged += XOverModel_PropertyChanged;
        }

        /// <summary>
        /// Resetting XOverFilterType still raises its PropertyChanged, so FilterType and Level are
        /// re-derived from the default code 0.
        /// </summary>
        public void DSPParametersReset()
        {
            Enable.Reset();
            Frequency.Reset();
            XOverFilterType.Reset();
        }

        /// <summary>
        /// Shared guard that stops the two handlers from triggering each other. Without it, setting
        /// FilterType during decoding would re-encode using the old Level.
        /// </summary>
        bool _isChanged;
        private void XOverModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_isChanged)
                return;
            if (e.PropertyName == nameof(Level) || e.PropertyName == nameof(FilterType))
            {
                if (Level <= 0)
                    return;
                _isChanged = true;
                // Each filter type takes eight codes. Type 1 with Level 3 gives 8 + 2 = 10. Type 2
                // counts Level in steps of two, so Level 8 gives 16 + 3 = 19.
                XOverFilterType.Value = FilterType == 2 ? FilterType * 8 + (Level / 2 - 1) : FilterType * 8 + (Level - 1);
                _isChanged = false;
            }
        }
        private void XOverFilterType_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_isChanged)
                return;
            _isChanged = true;
            // Inverse mapping. Code 10 gives FilterType 1 and Level 3; code 19 gives FilterType 2
            // and Level (3 + 1) * 2 = 8.
            FilterType = XOverFilterType.Value >= 16 ? 2 : XOverFilterType.Value / 8;
            Level = XOverFilterType.Value >= 16 ? (XOverFilterType.Value % 8 + 1) * 2 : XOverFilterType.Value % 8 + 1;            
            _isChanged = false;

        }
    }
}
