/*
 * Tracks a fixed set of scene presets for one device and keeps a second list of the presets whose
 * IsActive flag is set. When the user's selected index moves away from the current one, it sends a
 * scene recall to the device. Each preset's IsActive changes are observed so the active list
 * follows them, and emptying that list resets both indices to -1. SetActivePresets and
 * SetCurrentPreset bring device state in, while LoadPreset and SendPayLoad send commands out
 * through DeviceViewModel.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SpeakerManager.ViewModels;

public partial class PresetViewModel : ViewModelBase
{
    [ObservableProperty]
    private bool isCurrentActive;
    [ObservableProperty]
    private ObservableCollection<PresetModel> presetModelCollection = new ObservableCollection<PresetModel>();
    [ObservableProperty]
    private ObservableCollection<PresetModel> validPresetCollection = new ObservableCollection<PresetModel>();

    [ObservableProperty]
    private PresetModel currentPresetModel;
    [ObservableProperty]
    private int currentPresetIndex = -1;
    [ObservableProperty]
    private int currentSelectedPresetIndex = -1;

    public bool IsExporting { get; set; } = false;

    public DeviceViewModel DeviceViewModel { get; }

    public int MaxPresetCount { get; }

    public PresetViewModel(DeviceViewModel deviceViewModel, int maxPresetCount)
    {
        MaxPresetCount = maxPresetCount;
        DeviceViewModel = deviceViewModel;

        // One preset per slot, indexed 0 to MaxPresetCount-1, each watched so that an IsActive
        // change moves it into or out of ValidPresetCollection.
        for (int i = 0; i < MaxPresetCount; i++)
        {
            PresetModel preset = new PresetModel(i);
            PresetModelCollection.Add(preset);
            preset.PropertyChanged += Preset_PropertyChanged;
        }

        PropertyChanged += PresetViewModel_PropertyChanged;
        ValidPresetCollection.CollectionChanged += ValidPresetCollection_CollectionChanged;
    }

    private void ValidPresetCollection_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Fires on Clear and when the last active preset is removed, so no index keeps pointing at
        // a preset once none is active.
        if (ValidPresetCollection.Count == 0)
        {
            CurrentPresetIndex = -1;
            CurrentSelectedPresetIndex = -1;
        }
    }

    private void PresetViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Runs for every property of this view model; assigning -1 again raises no further event
        // because the value is unchanged, so the nested calls stop here.
        if (ValidPresetCollection.Count == 0)
        {
            CurrentPresetIndex = -1;
            CurrentSelectedPresetIndex = -1;
            return;
        }

        // Until both indices are set, there is neither active-state sync nor recall; for example,
        // SetCurrentPreset(3) starting from -1/-1 returns here on its first assignment.
        if (CurrentPresetIndex == -1 || CurrentSelectedPresetIndex == -1)
        {
            return;
        }
        if (e.PropertyName == "CurrentPresetModel")
        {
            if (CurrentPresetModel != null)
            {
                IsCurrentActive = CurrentPresetModel.IsActive;
            }
            else
            {
                IsCurrentActive = false;
            }
        }
        else if (e.PropertyName == "CurrentSelectedPresetIndex")
        {
            // Equal indices mean SetCurrentPreset made the change; with current 3 and the user
            // picking 5, preset 5 is recalled.
            if (CurrentPresetIndex != CurrentSelectedPresetIndex)
            {
                LoadPreset(PresetModelCollection[CurrentSelectedPresetIndex]);
            }
        }
        else if (e.PropertyName == "ValidPresetCollection")
        { }
    }

    public void Reset()
    {
        for (int i = 0; i < MaxPresetCount; i++)
        {
            PresetModelCollection[i].Clear();
        }
        // Clearing raises CollectionChanged, which also resets both indices to -1.
        ValidPresetCollection.Clear();
    }

    public void LoadPreset(PresetModel presetModel)
    {
        RecallPresetsSceneParamPayload payload = default;
        // The scene ID is the preset's index as a byte; each recall flag is 1 when that section
        // should be restored and 0 otherwise.
        payload.SceneID = (byte)presetModel.PresetIndex;
        payload.IsMixerUse = presetModel.IsMixerRecall ? (byte)1 : (byte)0;
        payload.IsInputUse = presetModel.IsInputRecall ? (byte)1 : (byte)0;
        payload.IsOutputUse = presetModel.IsOutputRecall ? (byte)1 : (byte)0;

        DeviceViewModel.SendPayLoad(DspControlType.PresetSceneRecallCmd, payload);
    }

    public void Update()
    {
        if (CurrentPresetModel != null)
        {
            IsCurrentActive = CurrentPresetModel.IsActive;
        }
        else
        {
            IsCurrentActive = false;
        }
    }

    public void SetCurrentPreset(int index)
    {
        if (index < 0 || index >= PresetModelCollection.Count)
        {
            return;
        }

        // Order matters: CurrentPresetIndex must already equal the new value when
        // CurrentSelectedPresetIndex changes, or the handler would send a recall back to the
        // device.
        CurrentPresetIndex = index;
        CurrentSelectedPresetIndex = index;
    }
    public void SetActivePresets(byte[] actives)
    {
        // actives needs at least MaxPresetCount entries, and only a byte of 1 marks a preset
        // active; each change passes through Preset_PropertyChanged and updates
        // ValidPresetCollection.
        for (int i = 0; i < MaxPresetCount; i++)
        {
            PresetModelCollection[i].IsActive = (actives[i] == 1);
        }
    }
    /// <summary>
    /// Appends missing active presets in index order, keeps the ones already listed and never
    /// removes inactive ones.
    /// </summary>
    public void AddValidPresets()
    {
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsActive && !ValidPresetCollection.Contains(preset))
            {
                ValidPresetCollection.Add(preset);
            }
        }
    }

    /// <summary>
    /// Rebuilds the list in index order, unlike Preset_PropertyChanged, which appends presets in
    /// the order they become active.
    /// </summary>
    public void ResetValidPresets()
    {
        ValidPresetCollection.Clear();
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsActive && !ValidPresetCollection.Contains(preset))
            {
                ValidPresetCollection.Add(preset);
            }
        }
    }

    private void Preset_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The Contains checks below keep each preset listed at most once.
        if (e.PropertyName == "IsActive")
        {
            PresetModel presetModel = sender as PresetModel;
            if (presetModel != null)
            {
                if (presetModel.IsActive)
                {
                    if (!ValidPresetCollection.Contains(presetModel))
                    {
                        ValidPresetCollection.Add(presetModel);
                    }
                }
                else
                {
                    if (ValidPresetCollection.Contains(presetModel))
                    {
                        ValidPresetCollection.Remove(presetModel);
                    }
                }
            }
        }
    }

    public void SendPayLoad(DspControlType dspControlType, IPayload payload)
    {
        DeviceViewModel.SendPayLoad(dspControlType, payload);
    }

    [RelayCommand]
    public void Store()
    {
        // Applies SetDefaultName only to presets whose IsSelected is set.
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsSelected)
            {
                preset.SetDefaultName();
            }
        }
    }

    [RelayCommand]
    public void Clear()
    {
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsSelected)
            {
                preset.Clear();
            }
        }
    }

    [RelayCommand]
    public void Recall()
    {
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsSelected)
            {
            }
        }
    }

    [RelayCommand]
    public void Load()
    {
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsSelected)
            {
            }
        }
    }

    [RelayCommand]
    public void Save()
    {
        foreach (var preset in PresetModelCollection)
        {
            if (preset.IsSelected)
            {
            }
        }
    }
}
