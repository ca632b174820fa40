// Stand-in for the speaker's serial (USB CDC) bootloader: not the real one, a plain program that lets
// MineDor's firmware update run. It makes a pty pair with socat, links the app's end into the by-id
// folder (MINEDOR_SERIAL_BY_ID, else /dev/serial/by-id) under a USB CDC name, and flashes one image
// with the commands of FlashBootCommands: it announces itself (Cmd_Version), waits for Cmd_Protocol,
// asks for the image by offset and length (Cmd_Read, asked again after 1 s of silence), checks each
// data packet's checksum and length and the whole image against its header, and reports the result
// (Cmd_Notify, 6 = done) until Cmd_Remind. With stopAfter it stops answering once that many image
// bytes have come, as a failing transfer does, then restarts and waits for the app's retry.
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using MineDor.Services;

namespace MineDorBootloader;

public static class Bootloader
{
    public const string PortLinkName = "usb-MineDor_CDC_Bootloader-if00";
    private const int ChunkSize = 256;

    public static string ByIdFolder =>
        Environment.GetEnvironmentVariable("MINEDOR_SERIAL_BY_ID") is { Length: > 0 } folder ? folder : "/dev/serial/by-id";

    /// <summary>Runs until one image is flashed (its version is returned) or nothing comes for idleSeconds (null).</summary>
    public static string? Run(int stopAfter = -1, int idleSeconds = 120)
    {
        Thread.Sleep(1000); // the device reboots into its bootloader
        Directory.CreateDirectory(ByIdFolder);
        string appEnd = Path.Combine(ByIdFolder, PortLinkName);
        string ownEnd = Path.Combine(Path.GetTempPath(), $"minedor-bootloader-{Environment.ProcessId}-{Environment.TickCount64}");
        using var socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={ownEnd} pty,raw,echo=0,link={appEnd}") { RedirectStandardError = true })!;
        try
        {
            for (int i = 0; i < 100 && !(File.Exists(ownEnd) && File.Exists(appEnd)); i++) Thread.Sleep(50);
            using var port = new SerialPort(ownEnd, 512000) { ReadTimeout = 1000, WriteTimeout = 1000 };
            port.Open();
            Console.WriteLine($"bootloader on {appEnd}");
            return new Session(port, stopAfter).Flash(idleSeconds);
        }
        finally
        {
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit();
            // socat, killed, leaves its links: the port leaves with the bootloader, as a device's does.
            File.Delete(appEnd);
            File.Delete(ownEnd);
        }
    }

    private sealed class Session(SerialPort port, int stopAfter)
    {
        public string? Flash(int idleSeconds)
        {
            Send(FlashBootCommands.Cmd_Version, Encoding.ASCII.GetBytes("BL1.0"));
            var idle = Stopwatch.StartNew();
            while (idle.Elapsed.TotalSeconds < idleSeconds)
            {
                var frame = ReadFrame();
                if (frame == null || frame[3] != FlashBootCommands.Cmd_Protocol[3]) continue;
                var result = Transfer();
                if (result.stalled)
                {
                    // Silent until the app gives up, then back as after a restart.
                    Thread.Sleep(4000);
                    port.DiscardInBuffer();
                    stopAfter = -1;
                    Send(FlashBootCommands.Cmd_Version, Encoding.ASCII.GetBytes("BL1.0"));
                    idle.Restart();
                    continue;
                }
                if (result.image == null) { idle.Restart(); continue; }
                var version = FirmwareImage.Check(result.image);
                Send(FlashBootCommands.Cmd_Notify, [(byte)(version != null ? 6 : 2)]);
                var remind = ReadFrame(3000);
                Console.WriteLine(remind?[3] == FlashBootCommands.Cmd_Remind[3] ? "result acknowledged" : "no cmd_remind");
                if (version != null) return version;
                idle.Restart();
            }
            return null;
        }

        /// <summary>Asks for the image piece by piece; the header (at offset 0) gives its length.</summary>
        private (byte[]? image, bool stalled) Transfer()
        {
            byte[] image = new byte[FirmwareImage.HeaderSize];
            int offset = 0, length = FirmwareImage.HeaderSize;
            while (offset < image.Length)
            {
                byte[]? data = null;
                for (int ask = 0; ask < 5 && data == null; ask++)
                {
                    Send(FlashBootCommands.Cmd_Read, [.. BitConverter.GetBytes(offset), .. BitConverter.GetBytes((ushort)length)]);
                    var frame = ReadFrame();
                    if (frame is { Length: > 7 } && frame[3] == FlashBootCommands.Cmd_Read[3] && frame.Length - 7 == length)
                        data = frame[6..^1];
                    else if (frame != null) Console.WriteLine($"bad data packet at {offset} ({frame.Length} bytes)");
                }
                if (data == null)
                {
                    Console.WriteLine($"the app stopped sending at offset {offset}");
                    return (null, false);
                }
                if (offset == 0)
                {
                    int total = FirmwareImage.Length(data);
                    if (total < FirmwareImage.HeaderSize) { Console.WriteLine("not a firmware image"); return (data, false); }
                    image = new byte[total];
                }
                data.CopyTo(image, offset);
                offset += length;
                length = Math.Min(ChunkSize, image.Length - offset);
                if (stopAfter >= 0 && offset >= stopAfter)
                {
                    Console.WriteLine($"stopped answering at offset {offset}");
                    return (null, true);
                }
            }
            return (image, false);
        }

        /// <summary>A 16-byte packet: the command's six bytes, the payload, zeros, the checksum.</summary>
        private void Send(byte[] command, byte[] payload)
        {
            byte[] packet = new byte[16];
            command.CopyTo(packet, 0);
            payload.CopyTo(packet, 6);
            packet[15] = (byte)(0x100 - packet[..15].Sum(b => b) & 0xFF);
            port.Write(packet, 0, packet.Length);
        }

        /// <summary>One frame from the app (A5 5A, two command bytes, length LE16 = rest + 2), if its bytes sum to 0.</summary>
        private byte[]? ReadFrame(int timeoutMs = 1000)
        {
            var deadline = Stopwatch.StartNew();
            var head = new List<byte>();
            while (deadline.ElapsedMilliseconds < timeoutMs)
            {
                if (port.BytesToRead == 0) { Thread.Sleep(2); continue; }
                head.Add((byte)port.ReadByte());
                if (head.Count == 1 && head[0] != 0xA5 || head.Count == 2 && head[1] != 0x5A) head.Clear();
                if (head.Count < 6) continue;
                int length = head[4] | head[5] << 8;
                byte[] frame = new byte[length + 4];
                head.CopyTo(frame);
                for (int at = 6; at < frame.Length; at++)
                {
                    while (port.BytesToRead == 0 && deadline.ElapsedMilliseconds < timeoutMs + 1000) Thread.Sleep(1);
                    if (port.BytesToRead == 0) return null;
                    frame[at] = (byte)port.ReadByte();
                }
                if ((frame.Sum(b => b) & 0xFF) == 0) return frame;
                Console.WriteLine("packet with a bad checksum");
                return frame[..6].Concat(new byte[1]).ToArray();
            }
            return null;
        }
    }
}

/// <summary>
/// The stand-in firmware image: a 32-byte header ("MDFW", total length u32, sum of the body's bytes
/// u32, version text) and a body of bytes drawn from the version.
/// </summary>
public static class FirmwareImage
{
    public const int HeaderSize = 32;

    public static byte[] Make(string version, int bodySize = 8192)
    {
        byte[] image = new byte[HeaderSize + bodySize];
        new Random(version.Sum(c => c)).NextBytes(image.AsSpan(HeaderSize));
        "MDFW"u8.CopyTo(image);
        BitConverter.GetBytes(image.Length).CopyTo(image, 4);
        BitConverter.GetBytes(Sum(image.AsSpan(HeaderSize))).CopyTo(image, 8);
        Encoding.ASCII.GetBytes(version).CopyTo(image, 12);
        return image;
    }

    public static int Length(byte[] header) => header.AsSpan(0, 4).SequenceEqual("MDFW"u8) ? BitConverter.ToInt32(header, 4) : 0;

    /// <summary>The image's version if its length and sum are right, else null.</summary>
    public static string? Check(byte[] image) =>
        Length(image) == image.Length && BitConverter.ToUInt32(image, 8) == Sum(image.AsSpan(HeaderSize))
            ? Encoding.ASCII.GetString(image, 12, HeaderSize - 12).TrimEnd('\0')
            : null;

    private static uint Sum(ReadOnlySpan<byte> bytes)
    {
        uint sum = 0;
        foreach (var b in bytes) sum += b;
        return sum;
    }
}
