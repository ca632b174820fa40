/*
 * Drives a channel's graphic equalizer screen and the channel groups that mirror a channel's
 * controls. GEQViewModel keeps the three bandwidth preset flags, the Bandwidth figure and the
 * GeqType device parameter in step through its own PropertyChanged and GeqType's
 * DSPPropertyChanged. It packs enable, bandwidth type and per-band gains into a DspGeqParamPayload
 * and unpacks one back into the same parameters. GroupViewModel builds a mirror channel model and
 * subscribes to each non-meter parameter of it and its DSP views. On every change it hands that
 * parameter to each distinct device among ControlChannels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;
using SpeakerManager.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace SpeakerManager.ViewModels
{
    public partial class GEQViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {

        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private double _bandwidth;

        [ObservableProperty]
        private DSPParameter<int> _geqType;

        /// <summary>
        /// Preset flags read by UpdateBandwidth in the order narrow, normal, wide, so if several
        /// are true the first one wins; if none is true, Bandwidth and GeqType stay as they were.
        /// </summary>
        [ObservableProperty]
        private bool _isNarrow;

        [ObservableProperty]
        private bool _isNormal;

        [ObservableProperty]
        private bool _isWide;

        [ObservableProperty]
        private DSPParameter<double> _meter;

        [ObservableProperty]
        private ObservableCollection<SectionViewModel> _sectionCollection;

        /// <summary>
        /// Its value carries no meaning of its own: each reset flips it, and
        /// ResetValue_PropertyChanged does the actual clearing.
        /// </summary>
        [ObservableProperty]
        private DSPParameter<bool> _resetValue;

        [RelayCommand]
        private async void Reset()
        {
            // Nothing is reset unless the user confirms with the primary button.
            var result = await MessageContentDialog.ShowMessage(Resources.GetString("ResetTip"));
            if (result == FAContentDialogResult.Primary)
            {
                DSPParametersReset();
            }
        }
        public void DSPParametersReset()
        {
            // Flipping rather than assigning a fixed value makes every reset a change relative to
            // the previous one.
            ResetValue.Value = !ResetValue.Value;
        }
        public ChannelViewModel ChannelViewModel { get; }

        public string AlgorithmName { get; }

        public GEQViewModel(string algorithmName, ChannelViewModel channelViewModel, int chn, bool isGroup = false)
        {
            AlgorithmName = algorithmName;
            ChannelViewModel = channelViewModel;
            // The equalizer type follows the channel's direction and is shared by every parameter
            // and section built below.
            var dspParamType = channelViewModel.ChannelViewModelType == ChannelViewModelType.Input ? DspParamType.InEqualizer : DspParamType.OutEqualizer;
            DspParamType = dspParamType;
            Enable = new(channelViewModel.ChannelIndex, false, dspParamType, 2);
            GeqType = new(channelViewModel.ChannelIndex, 2, 0, 1, dspParamType, 1);
            ResetValue = new(channelViewModel.ChannelIndex, false, dspParamType, 3);
            Meter = new(channelViewModel.ChannelIndex, 12, -60, -60, dspParamType, 5, (byte)1, 1);
            SectionCollection = new ObservableCollection<SectionViewModel>();
            
            // One section per band, so chn decides how many gains the payload carries.
            for (int i = 0; i < chn; i++)
            {
                var section = new SectionViewModel(ChannelViewModel.ChannelIndex, i, dspParamType);
                section.Index = i;
                SectionCollection.Add(section);
            }
            OnPropertyChanged(nameof(ChannelViewModel.ChannelIndex));

            // Subscribing before IsNormal is set lets that assignment run UpdateBandwidth, so
            // Bandwidth starts at 1.41 and GeqType at 1 instead of Bandwidth staying 0.
            this.PropertyChanged += GEQViewModel_PropertyChanged;
            IsNormal = true;

            RegisterDSPParameters(this, DSPParameterList, true);

            // Hooked after the initial preset is applied, so that first GeqType assignment never
            // reaches GeqType_DSPPropertyChanged.
            GeqType.DSPPropertyChanged += GeqType_DSPPropertyChanged;
            ResetValue.PropertyChanged += ResetValue_PropertyChanged;
        }

        /// <summary>
        /// Runs on any PropertyChanged from ResetValue, whatever the property name, and returns
        /// every band gain and the enable switch to their defaults.
        /// </summary>
        private void ResetValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            foreach (var section in SectionCollection)
            {
                section.Gain.Reset();
            }
            Enable.Reset();
        }

        /// <summary>
        /// Maps a Bandwidth value back to a preset by exact comparison: 2 gives narrow and type 0,
        /// 1.41 gives normal and type 1, 1 gives wide and type 2. Any other value, such as 1.4,
        /// changes nothing.
        /// </summary>
        public void UpdateGeqType()
        {
            if (Bandwidth == 2)
            {
                IsNarrow = true;
                GeqType.Value = 0;
            }
            else if (Bandwidth == 1.41)
            {
                IsNormal = true;
                GeqType.Value = 1;
            }
            else if (Bandwidth == 1)
            {
                IsWide = true;
                GeqType.Value = 2;
            }
        }

        /// <summary>
        /// Carries a type value from the device to the flags. For example, 2 sets IsWide, which
        /// through GEQViewModel_PropertyChanged sets Bandwidth to 1 and writes 2 back into GeqType.
        /// </summary>
        private void GeqType_DSPPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (GeqType.Value == 0)
            {
                IsNormal = false;
                IsWide = false;
                IsNarrow = true;
            }
            else if (GeqType.Value == 1)
            {
                IsNarrow = false;
                IsWide = false;
                IsNormal = true;
            }
            else if (GeqType.Value == 2)
            {
                IsNarrow = false;
                IsNormal = false;
                IsWide = true;
            }
        }

        private void GEQViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName== nameof(IsNormal)
                || e.PropertyName == nameof(IsNarrow)
                || e.PropertyName == nameof(IsWide))
            {
                UpdateBandwidth();
            }
        }

        /// <summary>
        /// Inverse of UpdateGeqType: the first true flag sets both the displayed Bandwidth and the
        /// type sent to the device.
        /// </summary>
        private void UpdateBandwidth()
        {
            if(IsNarrow)
            {
                Bandwidth = 2;
                GeqType.Value = 0;
            }
            else if(IsNormal)
            {
                Bandwidth = 1.41;
                GeqType.Value = 1;
            }
            else if(IsWide)
            {
                Bandwidth = 1;
                GeqType.Value = 2;
            }
        }
        /// <summary>
        /// Copies settings from another equalizer by band index; the source needs at least as many
        /// sections as this one, or indexing throws. Objects of other types are ignored.
        /// </summary>
        public void Restore(object obj)
        {
            if (obj is GEQViewModel m)
            {
                Enable.Value = m.Enable.Value;
                GeqType.Value = m.GeqType.Value;
                for (int i = 0; i < SectionCollection.Count; i++)
                {
                    SectionCollection[i].Gain.Value = m.SectionCollection[i].Gain.Value;
                }
            }
        }

        public DataProtocol.DSPPayload ToDSPParameterPayload()
        {
            DataProtocol.DSPPayload command = new DataProtocol.DSPPayload();
            // Index is the type's numeric value times MaxChn plus the channel. With a type value
            // of 3, MaxChn 16 and channel 5 it is 3 × 16 + 5 = 53, cast to ushort.
            command.AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + this.ChannelViewModel.ChannelIndex);
            // Size is the unmanaged layout size of the gain payload struct, not a count of bands.
            command.AlgorithmPayloadSize = (ushort)Marshal.SizeOf<DspGeqParamPayload>();
            DspGeqParamPayload payload = new DspGeqParamPayload();
            payload.Enable = Convert.ToByte(Enable.DSPValue);
            payload.BandwidthType = Convert.ToByte(GeqType.DSPValue);
            for (int i = 0; i < SectionCollection.Count; i++)
            {
                var section = SectionCollection[i];
                // Convert.ToInt16 throws OverflowException for a value outside the short range,
                // and the section count must not exceed the length of the payload's Gain array.
                payload.Gain[i] = Convert.ToInt16(section.Gain.DSPValue);
            }
            command.Payload = payload;
            return command;
        }
        /// <summary>
        /// Reverse of ToDSPParameterPayload, writing device-side values band by band; payloads of
        /// any other type leave the model untouched.
        /// </summary>
        public void SetToViewModel(IPayload payload)
        {
            if (payload is DspGeqParamPayload geqPayload)
            {
                Enable.DSPValue = Convert.ToInt32(geqPayload.Enable);
                GeqType.DSPValue = Convert.ToInt32(geqPayload.BandwidthType);
                for (int i = 0; i < SectionCollection.Count; i++)
                {
                    SectionCollection[i].Gain.DSPValue = Convert.ToInt32(geqPayload.Gain[i]);
                }
            }
        }
    }
    public partial class GroupChannelViewModel : AudioModelBase
    {
        [ObservableProperty]
        private string _groupChannelName;

        [ObservableProperty]
        private ChannelViewModel channelViewModel;

        public DeviceViewModel DeviceViewModel { get;}

        /// <summary>
        /// Pairs a group member's channel with the device that owns it, which GroupViewModel uses
        /// to route changes.
        /// </summary>
        public GroupChannelViewModel(DeviceViewModel deviceViewModel)
        {
            DeviceViewModel = deviceViewModel;
        }
    }

    public partial class GroupViewModel : AudioModelBase
    {
        [ObservableProperty]
        private string _groupName;

        [ObservableProperty]
        private ChannelViewModel _channelViewModel;

        [ObservableProperty]
        private ObservableCollection<GroupChannelViewModel> _controlChannels = new ObservableCollection<GroupChannelViewModel>();

        /// <summary>
        /// The true argument builds the mirror channel model that the group edits in place of a
        /// device channel.
        /// </summary>
        public GroupViewModel(int chn, ChannelViewModelType channelViewModelType) 
        {
            if (channelViewModelType == ChannelViewModelType.Input)
            {
                ChannelViewModel = new InputViewModel(chn, channelViewModelType, true);
            }
            else
            {
                ChannelViewModel = new OutputViewModel(chn, channelViewModelType, true);
            }
            // Must follow the assignment above, since registration walks ChannelViewModel's
            // parameters.
            RegisterGroupViewModel(this);
        }

        private void RegisterParameter(IDSPParameter parameter)
        {
            parameter.GetDSPIdentifier();
            // Meter items are skipped, so readings never get forwarded to group members.
            if (!DataProvider.IsMeterItem(parameter.DspParamType, (byte)parameter.DspControlItem))
            {
                parameter.DSPPropertyChanged += DSPParameter_DSPPropertyChanged;
            }
        }

        private void DSPParameter_DSPPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is IDSPParameter parameter)
            {
                // Each member channel takes the value into its own parameter at the same place,
                // which its device then sends. With no ControlChannels nothing is sent.
                int index = Parameters(ChannelViewModel).IndexOf(parameter);
                foreach (var item in ControlChannels)
                {
                    if (Parameters(item.ChannelViewModel).ElementAtOrDefault(index) is { } member)
                    {
                        member.DSPValue = parameter.DSPValue;
                    }
                }
            }
        }

        /// <summary>A channel's parameters in the order the group registers them.</summary>
        private static List<IDSPParameter> Parameters(ChannelViewModel channel) =>
            channel.DSPParameterList.Select(d => d.DSPParameter)
                .Concat(channel.DSPViews.Values.OfType<AudioModelBase>().SelectMany(m => m.DSPParameterList).Select(d => d.DSPParameter)).ToList();

        private void RegisterGroupViewModel(GroupViewModel group)
        {
            var chnVM = group.ChannelViewModel;
            foreach (var item in chnVM.DSPParameterList)
            {
                RegisterParameter(item.DSPParameter);
            }
            // Also registers the parameters of every DSP view that is an AudioModelBase, such as
            // the equalizer. Parameters added after construction are not subscribed.
            foreach (var item in chnVM.DSPViews.Values)
            {
                if(item is AudioModelBase model)
                {
                    foreach (var d in model.DSPParameterList)
                    {
                        RegisterParameter(d.DSPParameter);
                    }
                }
            }
        }

    }

    public partial class InputGroupViewModel : GroupViewModel
    {
        [ObservableProperty]
        private InputViewModel _inputViewModel;

        public InputGroupViewModel(int chn) : base(chn, ChannelViewModelType.Input)
        {
            // The base constructor always builds an InputViewModel for the Input type, so this
            // typed accessor is always filled.
            if (ChannelViewModel is InputViewModel inputViewModel)
            {
                InputViewModel = inputViewModel;
            }
        }
    }

    public partial class OutputGroupViewModel : GroupViewModel
    {
        [ObservableProperty]
        private OutputViewModel _outputViewModel;

        public OutputGroupViewModel(int chn) : base(chn, ChannelViewModelType.Output)
        {
            // The base constructor always builds an OutputViewModel for the Output type, so this
            // typed accessor is always filled.
            if (ChannelViewModel is OutputViewModel outputViewModel)
            {
                OutputViewModel = outputViewModel;
            }
        }
    }
}
