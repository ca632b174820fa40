/*
 * Holds one typed device parameter with limits, a default and a reset. Value clamps int and double
 * inputs to Minimum..Maximum. The object-typed DSP* members let untyped code read and write it.
 * DSPValue rescales raw integers from the device by the decimal Offset. Each
 * PropertyChanged/PropertyChanging is re-raised as DSPPropertyChanged/DSPPropertyChanging unless
 * IsNotSend is set. Reset uses that flag to restore the default without forwarding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using System;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public class DSPParameter<TValue> : ObservableObject, IDSPParameter
    {
        TValue _defaultValue;
        public TValue DefaultValue { get => _defaultValue; set => _defaultValue = value; }
        TValue _value;
        public TValue Value
        {
            get => _value;
            set
            {
                // Clamping applies only to int and double; bool and other types fall through
                // unchecked to the final SetProperty.
                if (typeof(TValue) == typeof(int))
                {
                    var val = Convert.ToInt32(value);
                    var maxVal = Convert.ToDouble(Maximum);
                    var minVal = Convert.ToInt32(Minimum);
                    if (val < minVal)
                    {
                        // Out-of-range input snaps to the limit. With Minimum 20 and Maximum
                        // 20000, setting 5 stores 20 and setting 25000 stores 20000.
                        SetProperty(ref _value, Minimum);
                        return;
                    }
                    if (val > maxVal)
                    {
                        SetProperty(ref _value, Maximum);
                        return;
                    }
                }
                else if (typeof(TValue) == typeof(double))
                {
                    var val = Convert.ToDouble(value);
                    var maxVal = Convert.ToDouble(Maximum);
                    var minVal = Convert.ToDouble(Minimum);
                    if (val < minVal)
                    {
                        SetProperty(ref _value, Minimum);
                        return;
                    }
                    if (val > maxVal)
                    {
                        SetProperty(ref _value, Maximum);
                        return;
                    }
                }
                // SetProperty raises no events when the new value equals the stored one.
                SetProperty(ref _value, value);
            }
        }
        TValue _maximum;
        TValue _minimum;
        public TValue Maximum { get => _maximum; set => SetProperty(ref _maximum, value); }
        public TValue Minimum { get => _minimum; set => SetProperty(ref _minimum, value); }
        /// <summary>
        /// Only a boxed value of exactly TValue is accepted; anything else is silently ignored. The
        /// same holds for DSPMinimum and DSPDefaultValue.
        /// </summary>
        public object DSPMaximum
        {
            get => Maximum;
            set
            {
                if (value is TValue)
                    Maximum = (TValue)value;
            }
        }
        /// <summary>The device's raw integer: the value times 10^Offset (bool as 0/1), as the setter takes it.</summary>
        public object DSPValue
        {
            get => Value is bool b ? (b ? 1 : 0) : (int)Math.Round(Convert.ToDouble(Value) * Math.Pow(10, Offset));
            set
            {
                // Only boxed int input is used. For bool, 0 gives false and any other number gives
                // true; non-int values are ignored.
                if (typeof(TValue) == typeof(bool))
                {
                    if (value is int v)
                    {
                        if (v == 0)
                            Value = (TValue)(object)false;
                        else
                            Value = (TValue)(object)true;
                    }
                }
                else if (typeof(TValue) == typeof(int))
                {
                    if (value is int v)
                    {
                        // Integer division by 10^Offset. With Offset 1, a raw 1257 becomes 125 and
                        // the remainder is dropped.
                        var newValue = v / (int)Math.Pow(10, Offset);
                        // Skips the write when nothing changed. Otherwise the assignment still
                        // passes through the clamping setter.
                        if (!newValue.Equals(Value))
                            Value = (TValue)(object)newValue;
                    }
                }
                else
                {
                    if (value is int v)
                    {
                        // Real division here, so with Offset 1 a raw 1257 becomes 125.7.
                        var newValue = v / Math.Pow(10, Offset);
                        if (!newValue.Equals(Value))
                            Value = (TValue)(object)newValue;
                    }
                }
            }
        }
        public object DSPMinimum
        {
            get => Minimum;
            set
            {
                if (value is TValue)
                    Minimum = (TValue)value;
            }
        }
        public object DSPDefaultValue
        {
            get => DefaultValue;
            set
            {
                if (value is TValue)
                    DefaultValue = (TValue)value;
            }
        }
        public DspParamType DspParamType { get; }
        public int DspControlItem { get; }

        public byte ItemSize { get; }
        public int Offset { get; }
        public string Name { get; }
        public int ChannelIndex { get; }
        public bool IsNotSend { get; set; }

        /// <summary>
        /// Gives the "type.item" form, for example the parameter type name, a dot, then the control
        /// item number.
        /// </summary>
        string GetDSPParameterName(DspParamType dspParamType, int dspControlItem)
        {
            return dspParamType.ToString() + "." + dspControlItem.ToString();
        }
        public DSPParameter(int chn, TValue maximum, TValue minimum, TValue defaultValue, DspParamType dspParamType, int dspControlItem, byte itemSize = 1, int offset = 0)
        {
            ChannelIndex = chn;
            Maximum = maximum;
            Minimum = minimum;
            DefaultValue = defaultValue;
            // Assigned after Maximum and Minimum so the setter clamps the default against the
            // limits set above.
            Value = defaultValue;
            DspParamType = dspParamType;
            DspControlItem = dspControlItem;
            ItemSize = itemSize;
            Offset = offset;
            Name = GetDSPParameterName(dspParamType, dspControlItem);
            // Hooked up last, so the assignments made during construction never reach
            // DSPPropertyChanged subscribers.
            RegisterEvents();
        }
        public DSPParameter(int chn, TValue defaultValue,  DspParamType dspParamType, int dspControlItem, byte itemSize = 1, int offset = 0)
        {
            ChannelIndex = chn;
            DefaultValue = defaultValue;
            Value = defaultValue;
            DspParamType = dspParamType;
            DspControlItem = dspControlItem;
            ItemSize = itemSize;
            Offset = offset;
            Name = GetDSPParameterName(dspParamType, dspControlItem);
            RegisterEvents();
        }
        public event PropertyChangingEventHandler? DSPPropertyChanging;
        public event PropertyChangedEventHandler? DSPPropertyChanged;

        public void RegisterEvents()
        {
            this.PropertyChanged += DSPParameter_PropertyChanged;
            this.PropertyChanging += DSPParameter_PropertyChanging;
        }

        /// <summary>
        /// While IsNotSend is true, changes stay local. Plain PropertyChanged still fires for
        /// bindings, but nothing is forwarded.
        /// </summary>
        private void DSPParameter_PropertyChanging(object? sender, PropertyChangingEventArgs e)
        {
            if (IsNotSend)
                return;
            if (e.PropertyName != nameof(IsNotSend))
                DSPPropertyChanging?.Invoke(this, e);
        }

        private void DSPParameter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(IsNotSend)
                return;
            if (e.PropertyName != nameof(IsNotSend))
                DSPPropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Restores DefaultValue with forwarding suppressed. Listeners on PropertyChanged still see
        /// the change.
        /// </summary>
        public void Reset()
        {
            IsNotSend = true;
            Value = DefaultValue;
            IsNotSend = false;
        }
    }
}
