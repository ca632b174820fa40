/*
 * Polls the HID bus once a second on the dispatcher timer and keeps ConnectedDevices in step with
 * devices matching the fixed vendor and product IDs. Each tick compares device paths: entries no
 * longer enumerated are removed and raise DeviceDisconnected, and new paths are wrapped, added and
 * raise DeviceConnected. Nothing is tracked until StartMonitoring runs.
 */
using Avalonia.Threading;
using HidLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MineDor.Services;

public class HidService
{
    public event EventHandler<HidDeviceWrapper>? DeviceDisconnected;
    public event EventHandler<HidDeviceWrapper>? DeviceConnected;

    private DispatcherTimer? _timer;
    private static readonly int _vendorId = 0x18B5;
    private static readonly int _productId = 0x0070;

    public List<HidDeviceWrapper> ConnectedDevices { get; private set; } = new List<HidDeviceWrapper>();

    public void StartMonitoring()
    {
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _timer.Tick += (_, __) => RefreshDevices();
        _timer.Start();
    }

    private void RefreshDevices()
    {
        // Interfaces whose input reports are 10 bytes or fewer are ignored, even when the IDs
        // match.
        var devices = HidDevices.Enumerate()
            .Where(x => x.Attributes.ProductId == _productId && x.Attributes.VendorId == _vendorId && x.Capabilities.InputReportByteLength > 10)
            .ToList();

        // Check Removed
        for (int i = ConnectedDevices.Count - 1; i >= 0; i--)
        {
            var existing = ConnectedDevices[i];
            if (!devices.Any(d => d.DevicePath == existing.Device.DevicePath))
            {
                // Walking backwards lets RemoveAt drop entries without shifting indices still to
                // be visited.
                ConnectedDevices.RemoveAt(i);
                DeviceDisconnected?.Invoke(this, existing);
            }
        }

        // Check Added
        foreach (var dev in devices)
        {
            // Matching by DevicePath keeps an existing wrapper across ticks instead of re-adding
            // it.
            if (!ConnectedDevices.Any(d => d.Device.DevicePath == dev.DevicePath))
            {
                var wrapper = new HidDeviceWrapper(dev);
                ConnectedDevices.Add(wrapper);
                DeviceConnected?.Invoke(this, wrapper);
            }
        }
    }
}
