/*
 * Holds an output-by-input routing grid and converts it to and from the device's matrix mixer
 * payload. The constructor builds one InputMixerViewModel per output, and each of those holds one
 * MixerModel per input, so a cell is reached as collection[output].MixerModelCollection[input].
 * ToDSPParameterPayload and SetToViewModel walk the same grid to write or read a payload indexed
 * [input][output]. DSPParametersReset returns every cell's enable and gain to their defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Attributes;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels;

[AudioType(DspParamType.MatrixMixer)]
public partial class MixerViewModel : ViewModelBase, IDSPParameterConverter, IDSPResettable
{
    [ObservableProperty] private int _inputNumber;
    [ObservableProperty] private int _outputNumber;
    [ObservableProperty] private ObservableCollection<InputMixerViewModel> _inputMixerViewModelCollection;
    [ObservableProperty] private InputMixerViewModel _currentInputMixerViewModel;

    public MixerViewModel(int inputNum, int outputNum)
    {
        InputNumber = inputNum;
        OutputNumber = outputNum;
        InputMixerViewModelCollection = new ObservableCollection<InputMixerViewModel>();
        for (int outIndex = 0; outIndex < OutputNumber; outIndex++)
        {
            var model = new InputMixerViewModel(InputNumber, outIndex);
            InputMixerViewModelCollection.Add(model);
        }

        // With zero outputs the collection stays empty and CurrentInputMixerViewModel is never
        // assigned.
        if (this.InputMixerViewModelCollection.Count > 0)
        {
            CurrentInputMixerViewModel = this.InputMixerViewModelCollection[0];
        }
    }

    public DSPPayload ToDSPParameterPayload()
    {
        // The size counts one MatrixMixerParam per cell plus 2, so 4 inputs and 8 outputs give 32
        // structs plus 2. The ushort cast keeps only the low 16 bits of any larger total.
        DSPPayload data = new DSPPayload
        {
            AlgorithmTypeIndex = 448,
            AlgorithmPayloadSize = (ushort) (Marshal.SizeOf<MatrixMixerParam>() * InputNumber * OutputNumber + 2),
        };

        var matrixMixerParam = new DspMatrixMixerParamPayload(InputNumber, OutputNumber);

        for (int inIndex = 0; inIndex < InputNumber; inIndex++)
        {
            for (int outIndex = 0; outIndex < OutputNumber; outIndex++)
            {
                // The view-model grid is indexed output first while the payload is indexed input
                // first, so the two indices swap places here.
                var model = InputMixerViewModelCollection[outIndex].MixerModelCollection[inIndex];
                // Convert.ToByte and Convert.ToInt16 throw OverflowException when a DSP value
                // falls outside the byte or short range.
                matrixMixerParam.MatrixMixerParams[inIndex][outIndex].Enable = Convert.ToByte(model.Enable.DSPValue);
                matrixMixerParam.MatrixMixerParams[inIndex][outIndex].Gain = Convert.ToInt16(model.Gain.DSPValue);
                matrixMixerParam.MatrixMixerParams[inIndex][outIndex].InputChannel = Convert.ToByte(model.InIndex);
                matrixMixerParam.MatrixMixerParams[inIndex][outIndex].OutputChannel = Convert.ToByte(model.OutIndex);
            }
        }

        data.Payload = matrixMixerParam;

        return data;
    }

    public void SetToViewModel(IPayload payload)
    {
        // Payloads of any other type are silently ignored. A matching payload must hold at least
        // InputNumber by OutputNumber entries, or the indexing fails.
        if (payload is DspMatrixMixerParamPayload matrixMixerParamPayload)
        {
            for (int inIndex = 0; inIndex < InputNumber; inIndex++)
            {
                for (int outIndex = 0; outIndex < OutputNumber; outIndex++)
                {
                    var model = InputMixerViewModelCollection[outIndex].MixerModelCollection[inIndex];

                    model.Enable.DSPValue = Convert.ToInt32(matrixMixerParamPayload.MatrixMixerParams[inIndex][outIndex].Enable);
                    model.Gain.DSPValue = Convert.ToInt32(matrixMixerParamPayload.MatrixMixerParams[inIndex][outIndex].Gain);
                    // The cell's channel numbers are also overwritten from the payload, so a
                    // payload whose channels differ from the cell positions relabels those cells.
                    model.InIndex = Convert.ToInt32(matrixMixerParamPayload.MatrixMixerParams[inIndex][outIndex].InputChannel);
                    model.OutIndex = Convert.ToInt32(matrixMixerParamPayload.MatrixMixerParams[inIndex][outIndex].OutputChannel);
                }
            }
        }
    }

    /// <summary>
    /// Only enable and gain are reset, so InIndex and OutIndex keep whatever SetToViewModel last
    /// wrote.
    /// </summary>
    public void DSPParametersReset()
    {
        for (int i = 0; i < OutputNumber; i++)
        {
            for (int j = 0; j < InputMixerViewModelCollection[i].MixerModelCollection.Count; j++)
            {
                InputMixerViewModelCollection[i].MixerModelCollection[j].Enable.Reset();
                InputMixerViewModelCollection[i].MixerModelCollection[j].Gain.Reset();
            }
        }
    }
}
