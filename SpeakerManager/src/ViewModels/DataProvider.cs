/*
 * Holds fixed tables and picker lists that the rest of the program reads through static members,
 * so no instance is ever needed. Parallel arrays give each input or output processing block, in
 * the same order, a label, an image key and a position. Dictionaries map parameter types to view
 * names and payload type names. IsMeterItem, IsIgnoreItem and IsResetItem sort incoming parameter
 * item numbers. The static constructor runs once, before any static member is first used, and
 * turns the English tables into localized IntMapString lists for combo boxes.
 */
#region

using Avalonia.Media;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace SpeakerManager.ViewModels;

/// <summary>
/// Every member is static, so all callers share one copy of each array, dictionary and collection,
/// and a change made by any caller is seen by all.
/// </summary>
public class DataProvider
{
    public static string ProductName { get; set; } = "AM";

    public static uint OnePacketSize { get; } = 200;

    /// <summary>
    /// Same value as OnePacketSize, but this is a plain public field rather than a getter-only
    /// property, so other code can reassign it at run time.
    /// </summary>
    public static uint OnePacketLength = 200; //One data frame length
    public static int InputColumn { get; } = 11;

    public static int InputLockColumn { get; } = 9;

    public static int OutputLockColumn { get; } = 8;

    /// <summary>
    /// Ten block labels in channel strip order, Source at position 0 through Compress at 9;
    /// InputKeys and InputLockIndexes use the same positions.
    /// </summary>
    public static string[] InputLabels { get; } =
    {
        "Source", "Mute", "Expander", "Gain", "Polarity", "Delay", "GEQ", "PEQ", "DEQ", "Compress"
    };

    /// <summary>
    /// Nine output block labels, Delay at 0 through OutputSource at 8, matching the order of
    /// OutputKeys and the values in OutputLockIndexes.
    /// </summary>
    public static string[] OutputLabels { get; } =
    {
        "Delay", "XOver", "FIR", "PEQ", "Gain", "Polarity", "Limiter", "Mute", "OutputSource"
    };

    /// <summary>
    /// The lockable input blocks, which are InputLabels without Source and Mute, in the same order
    /// as InputLockKeys.
    /// </summary>
    public static string[] InputLockLabels { get; } =
    {
        "Expander", "Gain", "Polarity", "Delay", "GEQ", "PEQ", "DEQ", "Compress"
    };

    public static string[] OutputLockLabels { get; } = { "Delay", "XOver", "FIR", "PEQ", "Gain", "Polarity", "Limiter" };

    public static string[] InputLockViewNames { get; } =
    {
        "Expander", "Gain", "Polarity", "Delay", "GEQ", "PEQ", "DEQ", "Compress"
    };

    public static string[] OutputLockViewNames { get; } =
        { "Delay", "XOver", "FIR", "PEQ", "Gain", "Polarity", "Limiter" };

    /// <summary>
    /// Twelve entries, where -1 marks positions that have no mapped index and the rest run from 0
    /// to 8 in ascending order.
    /// </summary>
    public static int[] InputIndexes { get; } = { -1, -1, 0, 1, -1, 2, 3, 4, 5, 6, 7, 8 };

    public static int[] PEQFrequencies { get; } =
    {
        31, 63, 125, 200, 315, 500, 800, 1250, 2000, 3150, 6300, 12500, 15000, 17500, 20000
    };

    public static Dictionary<DeviceType, string> DeviceTypeDictionary { get; } = new()
    {
        { DeviceType.SpeakerManager, "Speaker Manager" },
        { DeviceType.InterfaceChassis, "Interface Chassis" },
        { DeviceType.PowerAmplifier, "Power Amplifier" }
    };

    public static Dictionary<FileType, string> FileTypeDictionary { get; } = new()
    {
        { FileType.Firmware, "Firmware" },
        { FileType.Preset, "Preset" },
        { FileType.FIR, "FIR" }
    };

    public static Dictionary<string, string> ViewNameDictionary { get; } = new()
    {
        { "DelayViewModel", "Delay" },
        { "GEQViewModel", "GEQ" },
        { "PEQViewModel", "PEQ" },
        { "DEQViewModel", "DEQ" },
        { "ExpanderViewModel", "Expander" },
        { "CompressViewModel", "Compress" },
        { "XOverViewModel", "XOver" },
        { "LimiterViewModel", "Limiter" }
    };

    /// <summary>
    /// Several parameter types share one view name: OutputXOver, OutputFIR and OutputFirDataCode
    /// all map to "XOver", and both limiter types map to "Limiter".
    /// </summary>
    public static Dictionary<DspParamType, string> ViewModelNameDictionary { get; } = new()
    {
        { DspParamType.InputDelay, "Delay" },
        { DspParamType.InputGEQ, "GEQ" },
        { DspParamType.InputPEQ, "PEQ" },
        { DspParamType.InputDEQ, "DEQ" },

        { DspParamType.InputGain, "Gain" },
        { DspParamType.OutputGain, "Gain" },
        { DspParamType.InputExpander, "Expander" },
        { DspParamType.InputCompress, "Compress" },

        { DspParamType.OutputXOver, "XOver" },
        { DspParamType.OutputFIR, "XOver" },
        { DspParamType.OutputDelay, "Delay" },
        { DspParamType.OutputPEQ, "PEQ" },
        { DspParamType.MatrixMixer, "Mixer" },
        { DspParamType.OutputRMSLimiter, "Limiter" },
        { DspParamType.OutputFirDataCode, "XOver" },

        { DspParamType.OutputPeakLimiter, "Limiter" }
    };

    /// <summary>
    /// Values are payload type names held as strings; input and output versions of delay, PEQ and
    /// gain share one payload name.
    /// </summary>
    public static Dictionary<DspParamType, string> ViewPayloadDictionary { get; } = new()
    {
        { DspParamType.InputDelay, "DspDelayParamPayload" },
        { DspParamType.OutputDelay, "DspDelayParamPayload" },
        { DspParamType.InputGEQ, "DspGeqParamPayload" },
        { DspParamType.InputPEQ, "DspPeqParamPayload" },
        { DspParamType.OutputPEQ, "DspPeqParamPayload" },
        { DspParamType.InputDEQ, "DspDeqParamPayload" },

        { DspParamType.InputExpander, "DspExpanderParamPayload" },
        { DspParamType.InputCompress, "DspCompressorParamPayload" },
        { DspParamType.OutputXOver, "DspCrossoverParamPayload" },
        { DspParamType.OutputFIR, "DspFirControlParamPayload" },
        { DspParamType.OutputRMSLimiter, "DspRmsLimiterParamPayload" },
        { DspParamType.OutputPeakLimiter, "DspPeakLimiterParamPayload" },
        { DspParamType.InputGain, "DspGainParamPayload" },
        { DspParamType.OutputGain, "DspGainParamPayload" },
        { DspParamType.MatrixMixer, "DspMatrixMixerParamPayload" },
        { DspParamType.OutputFirDataCode, "FirFileParamPayload" }
    };

    /// <summary>
    /// Each value is the position of that block in InputLabels, for example Gain is 3. Polarity has
    /// no entry, so GetLockIndex returns -1 for it.
    /// </summary>
    public static Dictionary<string, int> InputLockIndexes { get; } = new()
    {
        { "Expander", 2 },
        { "Gain", 3 },
        { "Delay", 5 },
        { "GEQ", 6 },
        { "PEQ", 7 },
        { "DEQ", 8 },
        { "Compress", 9 }
    };

    /// <summary>
    /// Each value is the position in OutputLabels; FIR (2) and Polarity (5) are absent, so
    /// GetLockIndex returns -1 for them.
    /// </summary>
    public static Dictionary<string, int> OutputLockIndexes { get; } = new()
    {
        { "Delay", 0 },
        { "XOver", 1 },
        { "PEQ", 3 },
        { "Gain", 4 },
        { "Limiter", 6 }
    };

    /// <summary>
    /// Filled by the static constructor, mapping each English label in InputLabels to its localized
    /// text; it is a mutable public field, not a getter-only property.
    /// </summary>
    public static Dictionary<string, string> InputLabelDictionary = new();

    public static Dictionary<string, string> OutputLabelDictionary = new();

    /// <summary>
    /// Eight slopes in 6 dB/oct steps; the slope collections built in the static constructor give
    /// index i the key i + 1.
    /// </summary>
    public static string[] XOverSlopStrings { get; } =
    {
        "6dB/oct", "12dB/oct", "18dB/oct", "24dB/oct", "30dB/oct", "36dB/oct",
        "42dB/oct", "48dB/oct"
    };

    public static string[] XOverFilterStrings { get; } = { "Bessel", "Butterworth", "Linkwitz-Riley" };

    public static string[] DEQModeStrings { get; } =
    {
        "CutAbove", "BoostAbove", "CutBelow", "BoostBelow"
    };

    public static string[] PEQTypeShortStrings { get; } =
    {
        "PEQ", "LS6", "LS12", "LS-Q", "HS6", "HS12", "HS-Q", "AP6", "AP12", "BP", "LP6", "LP12", "LP-Q", "HP6",
        "HP12", "HP-Q"
    };

    public static string[] PEQTypeStrings { get; } =
    {
        "Parametric", "Low-Shelf 6dB/oct", "Low-Shelf 12dB/oct", "Low-Shelf Vari-Q", "High-Shelf 6dB/oct",
        "High-Shelf 12dB/oct", "High-Shelf Vari-Q", "All-Pass 6dB/oct", "All-Pass 12dB/oct", "Band-Pass",
        "Low-Pass 6dB/oct", "Low-Pass 12dB/oct", "Low-Pass Vari-Q", "High-Pass 6dB/oct", "High-Pass 12dB/oct",
        "High-Pass Vari-Q"
    };

    public static string[] GPIOConfigStrings { get; } =
    {
        "Disabled", "FireClosed", "FireOpen", "PresetRecallClosed"
    };

    public static int[] SampleRates { get; } = { 16000, 32000, 44100, 48000, 96000, 192000 };

    /// <summary>
    /// Parallel to InputLabels, so InputKeys[k] is the image for InputLabels[k]; OutputKeys,
    /// InputLockKeys and OutputLockKeys line up with their label arrays in the same way.
    /// </summary>
    public static string[] InputKeys { get; } =
    {
        "inImage", "muteImage", "expandImage", "gainImage", "polarityImage",
        "delayImage", "geqImage", "peqImage", "deqImage", "compImage"
    };

    public static string[] OutputKeys { get; } =
    {
        "delayImage", "xoverImage", "firImage", "peqImage", "gainImage", "polarityImage",
        "limiterImage", "muteImage", "outImage"
    };

    public static string[] InputLockKeys { get; } =
    {
        "expandImage", "gainImage", "polarityImage", "delayImage", "geqImage", "peqImage",
        "deqImage", "compImage"
    };

    public static string[] OutputLockKeys { get; } =
    {
        "delayImage", "xoverImage", "firImage", "peqImage", "gainImage", "polarityImage",
        "limiterImage"
    };

    public static int OutputColumn { get; } = 10;
    public static FontFamily IconFontFamily;
    /// <summary>
    /// Each collection is filled once by the static constructor and then shared by every view bound
    /// to it.
    /// </summary>
    public static ObservableCollection<IntMapString> DEQSectionFormatCollection { get; } = new();
    public static ObservableCollection<IntMapString> DEQModeCollection { get; } = new();
    public static ObservableCollection<IntMapString> FilterTypeCollection { get; } = new();
    public static ObservableCollection<IntMapString> DEQFilterTypeCollection { get; } = new();
    public static ObservableCollection<IntMapString> XOverFilterTypeCollection { get; } = new();
    public static ObservableCollection<IntMapString> XOverLowSlopeCollection { get; } = new();
    public static ObservableCollection<IntMapString> XOverHighSlopeCollection { get; } = new();
    public static ObservableCollection<IntMapString> SignalSourceCollection { get; } = new();
    public static ObservableCollection<IntMapString> AnalogSignalSourceCollection { get; } = new();
    public static ObservableCollection<IntMapString> DanteSourceCollection { get; } = new();
    public static ObservableCollection<IntMapString> AnalogSourceCollection { get; } = new();
    public static ObservableCollection<IntMapString> PresetCollection { get; } = new();
    public static ObservableCollection<IntMapString> GPIOConfigCollection { get; } = new();
    /// <summary>
    /// Returns the position of a lockable block in the label arrays, or -1 when the name has no
    /// entry: GetLockIndex("PEQ", Input) gives 7, and GetLockIndex("Polarity", Output) gives -1.
    /// </summary>
    public static int GetLockIndex(string viewName, ChannelViewModelType channelViewModelType)
    {
        // Only Input uses the input table; every other ChannelViewModelType value falls through to
        // the output table.
        if (channelViewModelType == ChannelViewModelType.Input)
        {
            if (InputLockIndexes.ContainsKey(viewName))
            {
                return (InputLockIndexes[viewName]);
            }
        }
        else
        {
            if (OutputLockIndexes.ContainsKey(viewName))
            {
                return (OutputLockIndexes[viewName]);
            }
        }

        return -1;
    }

    /// <summary>
    /// An item is ignored when it is a meter item, or when it is item 5 of InputGain. For example,
    /// (InputGain, 3) is true through IsMeterItem, while (OutputGain, 5) is false.
    /// </summary>
    public static bool IsIgnoreItem(DspParamType dspParamType, byte item)
    {
        if (IsMeterItem(dspParamType, item)) return true;

        // This extra case is limited to InputGain; OutputGain item 5 is not ignored.
        if (dspParamType == DspParamType.InputGain && item == 5) return true;

        return false;
    }

    /// <summary>
    /// Marks the one item number per type that means a reset action, for example 13 for InputDEQ
    /// and 6 for both PEQ types. Any type not listed, such as OutputGain, always returns false.
    /// </summary>
    public static bool IsResetItem(DspParamType dspParamType, byte item)
    {
        switch (dspParamType)
        {
            case DspParamType.InputExpander:
                if (item == 7) return true;

                break;

            case DspParamType.InputCompress:
                if (item == 7) return true;
                break;

            case DspParamType.InputDEQ:
                if (item == 13) return true;
                break;

            case DspParamType.InputPEQ:
                if (item == 6) return true;
                break;

            case DspParamType.InputGEQ:
                if (item == 3) return true;
                break;

            case DspParamType.OutputPEQ:
                if (item == 6) return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// Marks the item numbers that carry meter readings for each parameter type. Types without a
    /// case, such as MatrixMixer, OutputFIR and OutputFirDataCode, always return false.
    /// IsIgnoreItem also relies on this method.
    /// </summary>
    public static bool IsMeterItem(DspParamType dspParamType, byte item)
    {
        switch (dspParamType)
        {
            case DspParamType.InputGain:
                if (item == 3 || item == 4) return true;
                break;
            case DspParamType.OutputGain:
                if (item == 4 || item == 3) return true;
                break;

            case DspParamType.InputExpander:
                if (item == 9 || item == 10 || item == 8) return true;

                break;

            case DspParamType.InputDelay:
                if (item == 2 || item == 3) return true;
                break;
            case DspParamType.OutputDelay:
                if (item == 3 || item == 2) return true;
                break;

            case DspParamType.InputCompress:
                if (item == 10 || item == 9 || item == 8) return true;
                break;

            case DspParamType.OutputRMSLimiter:
                if (item == 7 || item == 5 || item == 6) return true;
                break;

            case DspParamType.OutputPeakLimiter:
                if (item == 5 || item == 3 || item == 4) return true;
                break;

            case DspParamType.InputDEQ:
                if (item == 14 || item == 15 || item == 16) return true;
                break;

            case DspParamType.InputPEQ:
                if (item == 7 || item == 8) return true;
                break;

            case DspParamType.InputGEQ:
                if (item == 5 || item == 4) return true;
                break;

            case DspParamType.OutputXOver:
                if (item == 7 || item == 6) return true;
                break;

            case DspParamType.OutputPEQ:
                if (item == 7 || item == 8) return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// Static field and property initializers run before this body, so the English arrays are
    /// already set when they are read here. Order matters in two places: XOverFilterStrings and
    /// DEQModeStrings are localized before the loops that copy them into collections.
    /// </summary>
    static DataProvider()
    {
        ProductName = App.IsOem ? "AM" : "AM";
        AnalogSignalSourceCollection.Clear();
        IntMapString intMapString = new IntMapString();
        intMapString.KeyValue = 0;
        intMapString.StringValue = Resources.GetString("Analog");
        // This same Analog object is added again to DanteSourceCollection and
        // AnalogSourceCollection, so editing it changes the entry in all three lists.
        AnalogSignalSourceCollection.Add(intMapString);
        SignalSourceCollection.Clear();
        IntMapString intMapString2 = new IntMapString();
        intMapString2.KeyValue = 0;
        intMapString2.StringValue = Resources.GetString("Analog");
        SignalSourceCollection.Add(intMapString2);
        // Shared by SignalSourceCollection and DanteSourceCollection; the "Dante" text is not
        // localized.
        IntMapString intMapString3 = new IntMapString();
        intMapString3.KeyValue = 1;
        intMapString3.StringValue = "Dante";
        SignalSourceCollection.Add(intMapString3);
        // Added only to the Dante and Analog source lists, with key 2, and not to
        // SignalSourceCollection.
        IntMapString intMapString4 = new IntMapString();
        intMapString4.KeyValue = 2;
        intMapString4.StringValue = Resources.GetString("TestSignal");
        DanteSourceCollection.Clear();
        DanteSourceCollection.Add(intMapString);
        DanteSourceCollection.Add(intMapString3);
        DanteSourceCollection.Add(intMapString4);
        AnalogSourceCollection.Clear();
        AnalogSourceCollection.Add(intMapString);
        AnalogSourceCollection.Add(intMapString4);
        GPIOConfigCollection.Clear();
        // The bound 4 matches the length of GPIOConfigStrings; the English entries are used as
        // resource keys, and each key is the entry's index.
        for (int i = 0; i < 4; i++)
        {
            IntMapString intMapString5 = new IntMapString();
            intMapString5.KeyValue = i;
            intMapString5.StringValue = Resources.GetString(GPIOConfigStrings[i]);
            GPIOConfigCollection.Add(intMapString5);
        }

        PresetCollection.Clear();
        // Fifty preset entries whose keys start at 0 while the shown text starts at 1: key 0
        // displays "1" and key 49 displays "50".
        for (int j = 0; j < 50; j++)
        {
            IntMapString intMapString6 = new IntMapString();
            intMapString6.KeyValue = j;
            intMapString6.StringValue = (j + 1).ToString();
            PresetCollection.Add(intMapString6);
        }

        // A getter-only auto property can only be reassigned inside the static constructor.
        // Because this runs before the loop that fills XOverFilterTypeCollection, that picker
        // shows localized names and not the English defaults.
        XOverFilterStrings = new string[3]
        {
            Resources.GetString("Bessel"),
            Resources.GetString("Butterworth"),
            Resources.GetString("LinkwitzRiley")
        };
        InputLabelDictionary.Clear();
        for (int k = 0; k < InputLabels.Length; k++)
        {
            // Dictionary.Add throws on a repeated key, which works here only because each table
            // holds distinct labels.
            InputLabelDictionary.Add(InputLabels[k], Resources.GetString(InputLabels[k]));
        }

        OutputLabelDictionary.Clear();
        for (int l = 0; l < OutputLabels.Length; l++)
        {
            OutputLabelDictionary.Add(OutputLabels[l], Resources.GetString(OutputLabels[l]));
        }

        for (int m = 0; m < DEQModeStrings.Length; m++)
        {
            // Overwrites the array in place, so from here on DEQModeStrings holds localized text,
            // not resource keys, and the loop that fills DEQModeCollection copies that text.
            DEQModeStrings[m] = Resources.GetString(DEQModeStrings[m]);
        }

        // An avares URI loads the font from the SpeakerManager assembly's Assets folder; the part
        // after # is the family name.
        IconFontFamily = new FontFamily("avares://SpeakerManager/Assets/#iconfont");
        XOverHighSlopeCollection.Clear();
        // Keys run from 1 to 8 while the array index is one lower, so key 1 shows "6dB/oct" and
        // key 8 shows "48dB/oct"; the low-slope loop below builds a separate but identical list.
        for (int n = 1; n <= 8; n++)
        {
            IntMapString intMapString7 = new IntMapString();
            intMapString7.KeyValue = n;
            intMapString7.StringValue = XOverSlopStrings[n - 1];
            XOverHighSlopeCollection.Add(intMapString7);
        }

        XOverLowSlopeCollection.Clear();
        for (int num = 1; num <= 8; num++)
        {
            IntMapString intMapString8 = new IntMapString();
            intMapString8.KeyValue = num;
            intMapString8.StringValue = XOverSlopStrings[num - 1];
            XOverLowSlopeCollection.Add(intMapString8);
        }

        // Keys equal the index into PEQTypeStrings, 0 for Parametric up to 15 for High-Pass
        // Vari-Q. These names are not localized and the list is not cleared first.
        for (int num2 = 0; num2 < PEQTypeStrings.Length; num2++)
        {
            IntMapString intMapString9 = new IntMapString();
            intMapString9.KeyValue = num2;
            intMapString9.StringValue = PEQTypeStrings[num2];
            FilterTypeCollection.Add(intMapString9);
        }

        // DEQ offers only three filter types with their own keys 0 to 2, so DEQ key 1 means LS-Q
        // even though LS-Q has key 3 in FilterTypeCollection.
        IntMapString intMapString10 = new IntMapString();
        intMapString10.KeyValue = 0;
        intMapString10.StringValue = "PEQ";
        DEQFilterTypeCollection.Add(intMapString10);
        IntMapString intMapString11 = new IntMapString();
        intMapString11.KeyValue = 1;
        intMapString11.StringValue = "LS-Q";
        DEQFilterTypeCollection.Add(intMapString11);
        IntMapString intMapString12 = new IntMapString();
        intMapString12.KeyValue = 2;
        intMapString12.StringValue = "HS-Q";
        DEQFilterTypeCollection.Add(intMapString12);
        // The bound 3 matches the three-element array assigned above, so every localized filter
        // name gets a key from 0 to 2.
        for (int num3 = 0; num3 < 3; num3++)
        {
            IntMapString intMapString13 = new IntMapString();
            intMapString13.KeyValue = num3;
            intMapString13.StringValue = XOverFilterStrings[num3];
            XOverFilterTypeCollection.Add(intMapString13);
        }

        // Copies the four DEQ mode names, already localized above, with keys 0 to 3 in CutAbove,
        // BoostAbove, CutBelow, BoostBelow order.
        for (int num4 = 0; num4 < 4; num4++)
        {
            IntMapString intMapString14 = new IntMapString();
            intMapString14.KeyValue = num4;
            intMapString14.StringValue = DEQModeStrings[num4];
            DEQModeCollection.Add(intMapString14);
        }

        // The section format list holds a single localized entry, with key 0.
        IntMapString intMapString15 = new IntMapString();
        intMapString15.KeyValue = 0;
        intMapString15.StringValue = Resources.GetString("Sequential");
        DEQSectionFormatCollection.Add(intMapString15);
    }
}
