using Device.Net;
using Hid.Net;
using Hid.Net.Windows;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MineDor.Services
{
    public class HidNetService
    {
        private IDevice _device;
        
        public async Task<HidDevice> InitializeAsync()
        {
            // Vendor ID: 0x18B5
            // Product ID: 0x0070 (USBC Dongle)
            var filterDefinition = new FilterDeviceDefinition(6325, 112);
            var deviceFactory = filterDefinition.CreateWindowsHidDeviceFactory();

            // Get the list of all connected devices matching the vendor and product ID
            var deviceDefinitions = await deviceFactory.GetConnectedDeviceDefinitionsAsync();
            // Only definitions whose read buffer exceeds 10 bytes are used, so the first interface
            // of the dongle with a usable input report wins.
            var deviceDefinition = deviceDefinitions.FirstOrDefault(d => d.ReadBufferSize > 10);

            // Returns null when no such interface is connected; callers must check for it.
            if (deviceDefinition == null)
            {
                Console.WriteLine("No device found.");
                return null;
            }

            // Get the device from the device definition
            var device = await deviceFactory.GetDeviceAsync(deviceDefinition);
            await device.InitializeAsync();

            // The as cast yields null if the factory returned a device that is not a HidDevice.
            return device as HidDevice;
        }
    }
}
