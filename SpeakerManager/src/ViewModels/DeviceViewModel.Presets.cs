/*
 * A device's presets and settings as the device holds them: the .preset file of DataProtocol both
 * ways (the channels, their blocks and the mixer as DSP payloads), a scene exported from or
 * imported into the device in file chunks, and the device's replies applied to the preset list,
 * the lock grid and the setting models. After login the device is asked for each of them.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels
{
    public partial class DeviceViewModel
    {
        /// <summary>The blocks that carry a payload, channel by channel, then the mixer.</summary>
        private IEnumerable<IDSPParameterConverter> Converters()
        {
            // Inputs come first, then outputs, and this order fixes the order of the payloads in
            // an exported file; the cast lets the two differently typed collections be joined.
            foreach (ChannelViewModel channel in InputViewModelCollection.Cast<ChannelViewModel>().Concat(OutputViewModelCollection))
            {
                // The channel itself is a converter for its own values, and it is yielded before
                // any of its blocks.
                yield return channel;
                foreach (var view in channel.DSPViews.Values)
                {
                    // A limiter gives its peak and RMS sub-blocks in that order in place of
                    // itself.
                    if (view is LimiterViewModel limiter)
                    {
                        yield return limiter.PeakLimiterViewModel;
                        yield return limiter.RmsLimiterViewModel;
                    }
                    else if (view is IDSPParameterConverter converter)
                        yield return converter;
                    // This is not an else branch, so a crossover that is itself a converter yields
                    // itself first and then its FIR block.
                    if (view is XOverViewModel xOver)
                        yield return xOver.FirViewModel;
                }
            }
            // The mixer comes once, after every channel.
            yield return MixerViewModel;
        }

        /// <summary>The block a payload of the file belongs to, found by its algorithm index.</summary>
        private IDSPParameterConverter Converter(DSPPayloadHead head)
        {
            // The matrix mixer has no channel, so it is resolved directly instead of through a
            // channel index.
            if (head.DspParamType == DspParamType.MatrixMixer)
                return MixerViewModel;
            // Other types map to a block name and are looked up on the channel the head names. An
            // unmapped type, a missing channel or block, or a block that is not a converter gives
            // null, which the caller skips.
            return DataProvider.ViewModelNameDictionary.TryGetValue(head.DspParamType, out var name)
                ? GetAudioModelBase(name, head.ChannelViewModelType, head.ChnIndex) as IDSPParameterConverter
                : null;
        }

        public PresetSceneFilePayload DeviceViewModelToPresetSceneFilePayload()
        {
            // Each converter gives one parameter payload, in the order Converters yields them.
            var payloads = Converters().Select(c => c.ToDSPParameterPayload()).ToList();
            // FIR coefficient payloads are added after all parameter payloads, one for each output
            // whose FIR has Tags above zero.
            payloads.AddRange(OutputViewModelCollection.Select(o => o.XOverViewModel.FirViewModel).Where(f => f.Tags > 0).Select(f => f.ToFirDataPayload()));
            int inputs = InputViewModelCollection.Count, outputs = OutputViewModelCollection.Count;
            var head = new FileHeadInfo(FileType.Preset, DeviceType.SpeakerManager);
            // AlgoNum counts every payload, the FIR data ones included, so it has to be set after
            // the list is complete.
            head.AlgoNum = (ushort)payloads.Count;
            head.InputChannelNum = (ushort)inputs;
            head.OutputChannelNum = (ushort)outputs;
            // Each linking table has half as many rows as channels, rounded down, and each row has
            // one zero byte per channel. For example, 4 inputs give 2 rows of 4 bytes, and 5
            // inputs also give 2 rows.
            var file = new PresetSceneFilePayload
            {
                FileHead = head,
                InputLabels = InputViewModelCollection.Select(c => Label(0, c)).ToList(),
                OutputLabels = OutputViewModelCollection.Select(c => Label(1, c)).ToList(),
                InputLinkingGroupTable = Enumerable.Range(0, inputs / 2).Select(_ => new byte[inputs]).ToArray(),
                OutputLinkingGroupTable = Enumerable.Range(0, outputs / 2).Select(_ => new byte[outputs]).ToArray(),
                Payloads = payloads,
            };
            // A null name is written as empty. A name longer than Filename is cut at its length,
            // which can split a multi-byte UTF-8 character.
            var name = Encoding.UTF8.GetBytes(Name ?? string.Empty);
            Array.Copy(name, file.Filename, Math.Min(name.Length, file.Filename.Length));
            return file;
        }

        /// <summary>
        /// Callers pass type 0 for inputs and 1 for outputs, and the channel index is narrowed to a
        /// byte.
        /// </summary>
        private static DspChannelLabelParamPayload Label(byte type, ChannelViewModel channel)
        {
            var label = new DspChannelLabelParamPayload(type, (byte)channel.ChannelIndex);
            var bytes = Encoding.UTF8.GetBytes(channel.ChannelName ?? string.Empty);
            // The channel name is truncated to the label field the same way the file name is.
            Array.Copy(bytes, label.Label, Math.Min(bytes.Length, label.Label.Length));
            return label;
        }

        /// <summary>
        /// Only the DSP payloads are applied; labels and linking tables in the file are not read
        /// here.
        /// </summary>
        public void SetPresetSceneFilePayloadToDeviceViewModel(PresetSceneFilePayload payload)
        {
            // A payload whose block cannot be found is skipped without error.
            foreach (var dspPayload in payload.Payloads)
                Converter(dspPayload.DSPPayloadHead)?.SetToViewModel(dspPayload.Payload);
        }

        /// <summary>Asks the device for the file of a scene; its chunks come back and are saved (OnFlashPresetSceneFilePayloadGet).</summary>
        public void ExportPreset(int sceneId) =>
            SendPayLoad(DspControlType.PresetSceneFilePayloadCmd, new FlashPresetSceneFilePayload(true) { SceneID = (byte)sceneId });

        /// <summary>Sends a file into a scene of the device: its first byte (the head's SceneID) names the scene; the chunks go on the device's acks.</summary>
        public void ImportPreset(int sceneId, PresetSceneFilePayload payload)
        {
            // The whole file is serialized into the preset transmission buffer for that scene
            // before the first chunk goes out.
            DataService.PresetFileTransmissionDataService.InitUploadBytes(sceneId, DataConverter.ToBytes(payload));
            // Only the first 500-byte chunk is sent here; ContinueUpload sends each following
            // chunk when the device acks the previous one.
            DataService.SendFilePayload(DataService.PresetFileTransmissionDataService, 500, DspControlType.PcUploadPresetSceneFilePayloadCmd);
        }

        /// <summary>Where an exported scene is written; null asks the user (the main view's save picker).</summary>
        public Func<Task<Stream>> ExportFileOpener { get; set; }

        /// <summary>
        /// This is the fallback used when ExportFileOpener is not set.
        /// </summary>
        private async Task<Stream> OpenExportFile()
        {
            // When there is no top level or storage provider, no picker is shown and null comes
            // back.
            var provider = TopLevel.GetTopLevel(App.MainView)?.StorageProvider;
            var file = provider == null ? null : await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                FileTypeChoices = [AppFilePickerFileTypes.PresetFile],
                DefaultExtension = "preset",
            });
            // A cancelled picker gives null, and the export handler then writes nothing.
            return file == null ? null : await file.OpenWriteAsync();
        }

        /// <summary>The device's answers to the preset, lock and setting commands, and its channel audio.</summary>
        private void RegisterSettingReplies()
        {
            // Channel audio the device uploads goes to the spectrum of its views.
            DataService.OnDeviceUploadChannelAudioDataPayloadCmd += (s, e) => AudioProcessService.Instance.ProcessBuffs(e.Payload);
            // Every reply handler posts its work to the Avalonia UI thread because it changes
            // view-model properties that are bound to views.
            DataService.OnActivePresetParamPayloadGet += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is not ActivePresetParamPayload active)
                    return;
                // The active set is applied before the selected preset, and Update runs last so it
                // sees both.
                PresetViewModel.SetActivePresets(active.ActivePreset);
                PresetViewModel.SetCurrentPreset(active.SelectPresetId);
                PresetViewModel.Update();
            });
            DataService.OnPresetStoreRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                // A scene id with no matching preset model is ignored.
                if (e.Payload is StorePresetsSceneParamPayload store && Preset(store.SceneID) is { } preset)
                {
                    preset.Name = Text(store.Filename);
                    preset.Description = Text(store.FileDescription);
                }
                // The active presets are queried again whether or not the reply matched, so the
                // list shows the stored scene.
                DataService.SendQueryCommand(DspControlType.PresetSceneFileActiveCmd);
            });
            DataService.OnPresetSceneFileRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is PresetsSceneFilenameParamPayload name && Preset(name.SceneID) is { } preset)
                    preset.Name = Text(name.Filename);
            });
            DataService.OnPresetSceneFileDescriptionRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is PresetsSceneFileDescriptionParamPayload description && Preset(description.SceneID) is { } preset)
                    preset.Description = Text(description.FileDescription);
            });
            DataService.OnPresetRecallRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is RecallPresetsSceneParamPayload recall)
                    PresetViewModel.SetCurrentPreset(recall.SceneID);
                // A recall changes the device's parameters, so every module parameter is read
                // again.
                DataService.SendQueryCommand(DspControlType.DSPAudioModuleParamCmd);
            });
            DataService.OnPresetSceneClearRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                // Scene 255 (the factory reset) is left to DeviceViewModel's own handler on the
                // same event.
                if (e.Payload is ClearPresetsSceneParamPayload { SceneID: < 255 } clear && Preset(clear.SceneID) is { } preset)
                    preset.Clear();
                DataService.SendQueryCommand(DspControlType.PresetSceneFileActiveCmd);
            });
            // The lambda is async so that the file opener and the write can be awaited on the UI
            // thread.
            DataService.OnFlashPresetSceneFilePayloadGet += (s, e) => Dispatcher.UIThread.Post(async () =>
            {
                // A file that arrives when no export was asked for is dropped.
                if (!PresetViewModel.IsExporting)
                    return;
                // The flag is cleared before the payload is checked, so a reply of the wrong type
                // also ends the export.
                PresetViewModel.IsExporting = false;
                if (e.Payload is not FlashPresetSceneFilePayload flash)
                    return;
                // A preset opener replaces the picker. The stream is disposed after the write, and
                // a null stream (for example, a cancelled picker) skips writing.
                await using var stream = await (ExportFileOpener ?? OpenExportFile)();
                if (stream != null)
                    await stream.WriteAsync(DataConverter.ToBytes(flash.PresetSceneFilePayload));
            });
            // One handler serves both the lock query reply and the lock config reply, updating the
            // device type and the lock grid from the same payload.
            EventHandler<AudioDataEventArgs> locks = (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is not ModuleSecurityLockPayload payload)
                    return;
                DeviceTypeViewModel.ModuleSecurityToViewModel(payload);
                LockViewModel.ModuleSecurityToViewModel(payload);
            });
            DataService.OnSecurityLockQueryCmdRes += locks;
            DataService.OnSecurityLockConfigCmdRes += locks;
            DataService.OnLoginPermissionSettingRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is SecurityParamPayload permission)
                    // Login with a password is what the lock tab turns on (AllowOtherLogin 1) when its box was clear.
                    LockViewModel.IsNeedPassword = permission.AllowOtherLogin == 1;
            });
            // Device and Dante network replies share SetNetwork and differ only in the model they
            // fill.
            DataService.OnDeviceNetworkConfigGet += (s, e) => Dispatcher.UIThread.Post(() => SetNetwork(SettingViewModel.NetworkModel, e.Payload));
            DataService.OnDanteNetworkConfigGet += (s, e) => Dispatcher.UIThread.Post(() => SetNetwork(SettingViewModel.DanteNetworkModel, e.Payload));
            DataService.OnLcdPanelControlQueryRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is not LcdControlParamPayload lcd)
                    return;
                var model = SettingViewModel.LcdSettingModel;
                model.BackLight = lcd.LcdBrightness;
                // Only a LockState of 1 counts as locked.
                model.IsLockLCD = lcd.LockState == 1;
                model.OffTime = lcd.LcdOffTime;
            });
            DataService.OnGPIOQueryRes += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                if (e.Payload is not GpioConfigParamPayload gpio)
                    return;
                // Only the first two entries of each array are read, one per GPIO.
                var model = SettingViewModel.GpioSettingModel;
                (model.Gpio1, model.Gpio2, model.PresetIndex1, model.PresetIndex2) =
                    (gpio.GpioFunction[0], gpio.GpioFunction[1], gpio.GpioPresetIndex[0], gpio.GpioPresetIndex[1]);
            });
        }

        /// <summary>After login: the scenes, locks and settings the device holds.</summary>
        private void QuerySettings()
        {
            // Each query is sent in this order, and its reply lands in the handlers registered in
            // RegisterSettingReplies.
            foreach (var query in new[] { DspControlType.PresetSceneFileActiveCmd, DspControlType.SecurityLockQueryCmd, DspControlType.DeviceNetworkQueryCmd,
                DspControlType.DanteNetworkQueryCmd, DspControlType.LcdPanelControlQueryCmd, DspControlType.GPIOConfigQueryCmd })
                DataService.SendQueryCommand(query);
        }

        /// <summary>
        /// A scene id past the end of the collection, such as 255, gives null, so replies for
        /// unknown scenes are ignored.
        /// </summary>
        private PresetModel Preset(int sceneId) => PresetViewModel.PresetModelCollection.ElementAtOrDefault(sceneId);

        /// <summary>
        /// Fixed-size text fields are zero-padded; trailing NULs are cut, so "Hall\0\0\0" becomes
        /// "Hall".
        /// </summary>
        private static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes).TrimEnd('\0');

        private static void SetNetwork(NetworkModel model, object payload)
        {
            if (payload is not NetworkSetupParamPayload network)
                return;
            // Only a DHCP value of 1 means automatic; any other value is treated as manual.
            model.IpConfigMode = network.DHCP == 1 ? IPConfigMode.Auto : IPConfigMode.Manual;
            model.IpAddress = NetHelper.IPBytesToString(network.IP);
            model.Mask = NetHelper.IPBytesToString(network.Netmask);
            model.Gateway = NetHelper.IPBytesToString(network.Gateway);
        }
    }
}
