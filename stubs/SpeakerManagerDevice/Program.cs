/*
 * Stand-in DSP speaker for SpeakerManager (not the real device): one device on UDP 127.0.0.1:8900
 * and, with --serial PATH, on a serial port (a socat pty). Options: --host, --port, --name,
 * --password, --inputs, --outputs, --dante, --serial. Stops on Enter or Ctrl+C.
 */
using SpeakerManagerDevice;

var settings = DeviceSettings.FromArgs(args);
using var device = new Device(settings);
device.StartUdp();
if (settings.SerialPort != null)
    device.StartSerial(settings.SerialPort);
Console.WriteLine($"SpeakerManager stand-in device '{settings.Name}' on {settings.Host}:{settings.Port}" + (settings.SerialPort != null ? $" and {settings.SerialPort}" : ""));
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
if (!Console.IsInputRedirected)
    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
stop.Wait();
