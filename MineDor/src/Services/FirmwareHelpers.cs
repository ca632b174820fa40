/*
 * Serial-port helpers for a framed protocol whose packets begin A5 5A. TryOpenPort opens a port
 * with retries, and ReadExact blocks until a set number of bytes arrive or a timeout passes.
 * ParseCmdRead and the two match helpers inspect received packets. BuildRDataPacket frames a slice
 * of file data, and CalculateChecksum fills its last byte.
 */
using System;
using System.Buffers;
using System.IO.Ports;
using System.Threading;

namespace MineDor.Services
{
    public static class FirmwareHelpers
    {
        /// <summary>
        /// Returns true at once if the port is already open. Only IOException and
        /// UnauthorizedAccessException are retried, each followed by a sleep, even after the last
        /// attempt; other exceptions propagate. With maxRetries of zero or less it returns false
        /// without trying.
        /// </summary>
        public static bool TryOpenPort(SerialPort port, int maxRetries = 3, int retryDelayMs = 250)
        {
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    if (!port.IsOpen)
                    {
                        port.Open();
                        return true; // Success
                    }
                    return true; // Already open
                }
                catch (System.IO.IOException ex)
                {
                    Console.WriteLine($"[Retry {i + 1}] Failed to open port {port.PortName}: {ex.Message}");
                    Thread.Sleep(retryDelayMs);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Console.WriteLine($"[Retry {i + 1}] Port {port.PortName} is in use: {ex.Message}");
                    Thread.Sleep(retryDelayMs);
                }
            }

            return false; // Failed to open port after retries
        }
        
        /// <summary>
        /// Needs at least 12 bytes. BitConverter follows the machine's byte order, so the
        /// little-endian layout holds on little-endian hosts. Bytes 00 10 00 00 at 6–9 give
        /// fileSize 4096, and 00 02 at 10–11 give chunkSize 512.
        /// </summary>
        public static (int fileSize, int chunkSize) ParseCmdRead(byte[] packet)
        {
            // Packet layout assumed:
            // 0–1:   A5 5A
            // 2–3:   12 51 (command ID)
            // 4–5:   (length bytes)
            // 6–9:   total file size (little endian)
            // 10–11: max chunk size

            int fileSize = BitConverter.ToInt32(packet, 6);
            int chunkSize = BitConverter.ToUInt16(packet, 10);

            return (fileSize, chunkSize);
        }
        
        /// <summary>
        /// Polls every 5 ms instead of relying on the port's ReadTimeout, filling buffer from index
        /// 0 until exactly count bytes are in. For count 64 arriving as 40 then 24 bytes, two reads
        /// fill buffer[0..63] and 64 is returned. When it throws, the caller is not told how many
        /// bytes were already written.
        /// </summary>
        public static int ReadExact(SerialPort port, byte[] buffer, int count, int timeoutSeconds = 3)
        {
            int bytesRead = 0;
            var deadline = TimeSpan.FromSeconds(timeoutSeconds);
            var timer = System.Diagnostics.Stopwatch.StartNew();

            while (bytesRead < count)
            {
                if (timer.Elapsed > deadline)
                    throw new TimeoutException($"Serial read timed out after {deadline.TotalMilliseconds} ms");

                if (port.BytesToRead > 0)
                {
                    int r = port.Read(buffer, bytesRead, count - bytesRead);
                    if (r > 0)
                        bytesRead += r;
                }
                else
                {
                    Thread.Sleep(5);
                }
            }

            return bytesRead;
        }
        
        /// <summary>
        /// Prefix test: true when buffer starts with every byte of command; a shorter buffer gives
        /// false, not an error.
        /// </summary>
        public static bool IsPayloadMatch(ReadOnlySpan<byte> buffer, ReadOnlySpan<byte> command)
        {
            return buffer.Length >= command.Length &&
                   buffer.Slice(0, command.Length).SequenceEqual(command);
        }
        
        /// <summary>
        /// Compares only index 3, the second command-ID byte in ParseCmdRead's layout (for example
        /// 0x51). Both spans need at least four bytes, or indexing throws.
        /// </summary>
        public static bool IsCommandMatch(ReadOnlySpan<byte> buffer, ReadOnlySpan<byte> command)
        {
            return buffer[3] == command[3];
        }
        
        /// <summary>
        /// Frame: the 4-byte header A5 5A 12 51, a 2-byte little-endian length equal to data length
        /// plus 3, the data, then the checksum. For length 10 the field is 13 (0D 00) and the
        /// packet is 17 bytes, with the checksum taken over the first 16. offset plus length must
        /// lie within fileData or Array.Copy throws.
        /// </summary>
        public static byte[] BuildRDataPacket(byte[] fileData, int offset, int length)
        {
            byte[] header = { 0xA5, 0x5A, 0x12, 0x51 };

            // Payload: length field + data + checksum slot
            byte[] payload = new byte[length + 2 + 1]; // +2: length bytes, +1: checksum
            ushort lengthField = (ushort)(length + 2 + 1);
            payload[0] = (byte)(lengthField & 0xFF);
            payload[1] = (byte)((lengthField >> 8) & 0xFF);

            Array.Copy(fileData, offset, payload, 2, length);

            // Build full packet with placeholder checksum
            byte[] fullPacket = new byte[6 + length + 1];
            Array.Copy(header, 0, fullPacket, 0, 4);
            // payload's last slot is still zero and lands on the packet's final byte, which the
            // checksum then overwrites.
            Array.Copy(payload, 0, fullPacket, 4, payload.Length);

            // Calculate checksum on packet excluding checksum byte
            fullPacket[fullPacket.Length - 1] = CalculateChecksum(fullPacket, fullPacket.Length - 1);

            return fullPacket;
        }
        
        /// <summary>
        /// Sums the first length bytes and returns the negated low byte, so all bytes plus the
        /// checksum total 0 modulo 256. For A5 5A 12 51 the sum is 0x162, its low byte 0x62, and
        /// the checksum 0x9E.
        /// </summary>
        public static byte CalculateChecksum(byte[] buffer, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += buffer[i];
            }
            // Checksum is two's complement of sum & 0xFF
            return (byte)(((~sum + 1) & 0xFF));
        }
        
    }
}
