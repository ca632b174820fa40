/*
 * Collects the device parameters of an audio model into a list of DSPParameterTree entries.
 * RegisterDSPParameters walks the model's public properties by reflection. It adds every property
 * whose value is an IDSPParameter, then descends into list properties whose items are
 * AudioModelBase instances. The nested parameters are appended to the same list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace SpeakerManager.ViewModels
{
    public class DSPParameterTree
    {
        public IDSPParameter DSPParameter { get; }        
        public List<DSPParameterTree> Children { get; } = new List<DSPParameterTree>();

        public DSPParameterTree(IDSPParameter parameter)
        {
            DSPParameter = parameter;
        }
    }

    [Serializable]
    public partial class AudioModelBase : ViewModelBase
    {
        [ObservableProperty] bool _isLock;
        public List<DSPParameterTree> DSPParameterList { get; } = new List<DSPParameterTree>();

       public AudioModelBase()
        {
        }

        public DspParamType DspParamType { get; set; }



        /// <summary>
        /// Only the outermost call clears dspTree; recursive calls pass isClear false so nested
        /// models append. Entries are flat, with Children left empty. The order follows
        /// GetProperties, which .NET does not guarantee.
        /// </summary>
        public void RegisterDSPParameters(AudioModelBase audioModelBase, List<DSPParameterTree> dspTree, bool isClear = true)
        {
            if (isClear)
                dspTree.Clear();
            PropertyInfo[] properties = audioModelBase.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                if (property.GetValue(audioModelBase) is IDSPParameter subProperty)
                {
                    dspTree.Add(new DSPParameterTree(subProperty));
                }
                // Any IList qualifies, but only items deriving from AudioModelBase are followed;
                // other elements are skipped.
                if (property.GetValue(audioModelBase) is IList list)
                {
                    foreach (var item in list)
                    {
                        if (item is AudioModelBase subListProperty)
                        {
                            this.RegisterDSPParameters(subListProperty, dspTree, false);
                        }

                    }
                }                
            }
        }
        private void Parameter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {

        }
    }
}
