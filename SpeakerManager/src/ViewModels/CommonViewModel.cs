/*
 * Keeps same-named DSP parameters in step across every channel in ChannelViewModelList. When a
 * channel is added, its own parameters and those of each DSP view that is an AudioModelBase are
 * grouped by parameter name and subscribed. A change on any one is then copied to all others under
 * that name. Removing a channel unsubscribes its parameters and takes them out of their groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SpeakerManager.ViewModels;

public class CommonViewModel : ViewModelBase
{
    public ObservableCollection<ChannelViewModel> ChannelViewModelList { get; } = new();
    /// <summary>
    /// Maps a parameter name to every registered parameter carrying it, across all channels.
    /// </summary>
    public Dictionary<string, List<IDSPParameter>> LinkDSPParameterList { get; } = new Dictionary<string, List<IDSPParameter>>();
    public CommonViewModel()
    {
        ChannelViewModelList.CollectionChanged += ChannelViewModelList_CollectionChanged;
    }

    /// <summary>
    /// Adds each parameter to the list for its name, creating the list on first sight, and
    /// subscribes to its changes; registering the same model twice adds and subscribes its
    /// parameters twice.
    /// </summary>
    private void RegisterLink(AudioModelBase audio)
    {
        foreach (var dspParameter in audio.DSPParameterList)
        {
            if (LinkDSPParameterList.ContainsKey(dspParameter.DSPParameter.Name))
            {
                LinkDSPParameterList[dspParameter.DSPParameter.Name].Add(dspParameter.DSPParameter);
            }
            else
            {
                var tempList = new List<IDSPParameter>();
                tempList.Add(dspParameter.DSPParameter);
                LinkDSPParameterList.Add(dspParameter.DSPParameter.Name, tempList);
            }
            dspParameter.DSPParameter.DSPPropertyChanged += Dsp_DSPPropertyChanged;
        }
    }

    private void UnRegisterLink(AudioModelBase audio)
    {
        foreach (var dspParameter in audio.DSPParameterList)
        {
            if (LinkDSPParameterList.ContainsKey(dspParameter.DSPParameter.Name))
            {
                dspParameter.DSPParameter.DSPPropertyChanged -= Dsp_DSPPropertyChanged;
                var temp = LinkDSPParameterList[dspParameter.DSPParameter.Name];
                // With one entry or fewer the whole name is dropped; otherwise only this parameter
                // is removed from the list.
                if (temp.Count <= 1)
                {
                    LinkDSPParameterList.Remove(dspParameter.DSPParameter.Name);
                }
                else
                {
                    temp.Remove(dspParameter.DSPParameter);
                }
            }
        }
    }

    /// <summary>
    /// Only Add and Remove are handled; Reset, Replace and Move leave the registrations as they
    /// were.
    /// </summary>
    void ChannelViewModelList_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (var newItem in e.NewItems)
                    {
                        if (newItem is ChannelViewModel channelViewModel)
                        {
                            // The channel view model is itself an AudioModelBase, so its own
                            // parameters are linked as well as those of its DSP views.
                            RegisterLink(channelViewModel);
                            foreach (var dspChannelModel in channelViewModel.DSPViews.Values)
                            {
                                if (dspChannelModel is AudioModelBase audioModel)
                                {
                                    RegisterLink(audioModel);
                                }
                            }
                        }
                    }
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var newItem in e.OldItems)
                    {
                        if (newItem is ChannelViewModel channelViewModel)
                        {
                            UnRegisterLink(channelViewModel);
                            foreach(var dspChannelModel in channelViewModel.DSPViews.Values)
                            {
                                if(dspChannelModel is AudioModelBase audioModel)
                                {
                                    UnRegisterLink(audioModel);
                                }
                            }
                            
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Copies the sender's DSPValue into every parameter with the same name, the sender included.
    /// For example, if two channels each register a parameter under one name, setting one to 5
    /// writes 5 into both.
    /// </summary>
    private void Dsp_DSPPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is IDSPParameter dsp && LinkDSPParameterList.ContainsKey(dsp.Name))
        {
            foreach (var item in LinkDSPParameterList[dsp.Name])
            {
                // Items that DataProvider.IsIgnoreItem reports for their parameter type and
                // control item are not written.
                if(!DataProvider.IsIgnoreItem(item.DspParamType, (byte)item.DspControlItem))
                {
                    var val = dsp.DSPValue;
                    item.DSPValue = val;
                }
            }
        }
    }
}
