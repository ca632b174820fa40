using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using System.Drawing;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Drawing.Drawing2D;
using Microsoft.Win32.SafeHandles;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using MineDor.Enums;

namespace MineDor.Services
{
    /// <summary>
    /// Samples two lower-screen zones on a dedicated STA thread, turns them into quantized LED
    /// colours, and widens the polling interval when errors are reported. Smoothing state is kept
    /// per zone name and is reset when the mode changes.
    /// </summary>
    public class ScreenSamplerService : IDisposable
    {
        // BitBlt API constants and P/Invoke
        private const uint SRCCOPY = 0x00CC0020;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        // Instance fields
        private readonly BlockingCollection<Action> _taskQueue = new();

        private int _pollIntervalMs;
        private Timer? _pollTimer;
        private Thread? _staThread;
        private volatile bool _isStopping;
        private bool _started;
        private bool _hasStopped;
        private bool _disposed;

        private int _sampleWidth = 100; // Wider: 100px horizontal coverage
        private int _sampleHeight = 50; // Shorter: 50px vertical coverage
        private bool _useBitBltCapture = true; // Use BitBlt API by default
        private int _fallbackCount = 0;

        // Dynamic polling rate fields
        private int _basePollingRate = 25;
        private int _currentPollingRate = 25;
        private int _maxPollingRate = 200;
        private int _minPollingRate = 25;
        private int _errorCount = 0;
        private int _successCount = 0;
        private readonly object _pollingRateLock = new object();
        private DateTime _lastErrorTime = DateTime.MinValue;

        private PerformanceMode _currentPerformanceMode;  // Default performance mode for screen capture

        public event Action<Dictionary<string, string>>? OnColorsUpdated;

        public bool IsRunning => _started && !_isStopping;
        public bool IsUsingBitBltCapture => _useBitBltCapture;
        public int FallbackCount => _fallbackCount;

        // Public access to polling rate
        public int CurrentPollingRate => _currentPollingRate;
        public int ErrorCount => _errorCount;
        public int SuccessCount => _successCount;

        public void ClearSmoothingHistory()
        {
            // Without the previous-colour entry, the next frame is treated as a first frame and
            // stores a fresh baseline. This avoids a change check against an old colour.
            _prevSmoothed8Bit.Clear(); // Critical - clears 8-bit LED history
            _smoothingHistory.Clear(); // Clears full-color history
            Console.WriteLine("[ScreenSampler] Manually cleared all smoothing history");
        }

        // Adjustable parameters
        public double _smoothingFactor = 50.0;
        public double _vibrancy = 100.0;

        // Resource optimization: Pool and reuse objects. Both zones' threads write these at once.
        private readonly ConcurrentDictionary<string, ColorResult> _prevSmoothed8Bit = new();
        private readonly ConcurrentDictionary<string, Queue<ColorResult>> _smoothingHistory = new();

        private const int Deadband = 2;

        // LED processing constants
        private const double LedColorRange = 100.0; // UI uses 0-100% range
        private const int LedBrightnessLevels = 64; // Matches the Solralia LED specification
        private const int FadeToBlackThreshold = 3;

        public ScreenSamplerService()
        {
            // Create a dedicated STA thread for screen capture
            _staThread = new Thread(ScreenCaptureThreadMain, 1024 * 1024); // 1MB stack size
            if (OperatingSystem.IsWindows()) _staThread.SetApartmentState(ApartmentState.STA);
            _staThread.IsBackground = true;
            _staThread.Start();
        }

        public void Start(int pollingRate = 25)
        {
            int refreshRate = WindowsScreenHelpers.GetRefreshRate();

            // Validate polling rate based on refresh rate
            int outputPollingRate = refreshRate > 120 ? Math.Max(pollingRate, 16) : pollingRate;

            // Set base polling rate and initialize dynamic polling
            _basePollingRate = outputPollingRate;
            _currentPollingRate = outputPollingRate;
            _minPollingRate = outputPollingRate;
            // The ceiling is four times the base or 200 ms, whichever is larger. A base of 25
            // gives 200, and a base of 80 gives 320.
            _maxPollingRate = Math.Max(outputPollingRate * 4, 200); // Max 4x base rate or 200ms

            // Initialize polling rate and create timer
            _pollIntervalMs = _currentPollingRate;
            _pollTimer = new Timer(_pollIntervalMs);
            // Timer ticks run on thread-pool threads. They only enqueue work, and all capture runs
            // on the single STA thread.
            _pollTimer.Elapsed += (_, _) => EnqueuePoll();
            _pollTimer.Start();
            _started = true;

            Console.WriteLine($"[ScreenSampler] Started with dynamic polling rate: {_currentPollingRate}ms (base: {_basePollingRate}ms, max: {_maxPollingRate}ms)");
        }

        private void ScreenCaptureThreadMain()
        {
            foreach (var task in _taskQueue.GetConsumingEnumerable())
            {
                try { task(); }
                catch (Exception ex) { Console.WriteLine($"[ScreenSampler Thread Error] {ex}"); }
            }
        }

        public void Stop()
        {
            // Returns early unless the timer is running. Stop therefore does nothing after a stop
            // or if Start was never called, and a service disposed before Start leaves its capture
            // thread blocked in the queue.
            if (_pollTimer?.Enabled != true) return;
            _isStopping = true;
            _pollTimer?.Stop();

            // Clear any pending tasks
            while (_taskQueue.TryTake(out _, 0)) { }
            _taskQueue.CompleteAdding();
            // Join ends once the consumer loop finishes. That happens only after CompleteAdding,
            // which is why the order above matters.
            _staThread!.Join();

            _hasStopped = true;
            _started = false;
        }

        private void EnqueuePoll()
        {
            // Nothing new is queued while an earlier poll is still waiting, so a slow capture
            // drops ticks instead of letting them pile up.
            if (_isStopping || _taskQueue.Count > 0) return;
            _taskQueue.TryAdd(Poll);
        }

        public void Poll()
        {
            if (_isStopping) return;

            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var display = mainWindow?.Screens?.Primary;
            if (display == null) return;

            var bounds = display.Bounds;
            var screenX = bounds.X;
            var screenY = bounds.Y;
            var screenWidth = bounds.Width;
            var screenHeight = bounds.Height;

            // Validate screen dimensions
            if (screenWidth <= 0 || screenHeight <= 0 || screenWidth > 7680 || screenHeight > 4320)
            {
                Console.WriteLine($"[ScreenSampler] Invalid screen bounds detected: {screenWidth}x{screenHeight}, skipping capture");
                return;
            }

            var zones = new[]
            {
                // Left zone anchored near the bottom-left corner of the screen
                ("Left", screenX + 150, screenY + screenHeight - _sampleHeight - 150),
                // Right zone aligned with Left zone's Y position
                ("Right", screenX + screenWidth - _sampleWidth - 150, screenY + screenHeight - _sampleHeight - 150)
            };

            var results = new Dictionary<string, string>();

            if (_currentPerformanceMode == PerformanceMode.Quality)
            {
                // QUALITY MODE: Individual sub-zone analysis, 6 LEDs per side
                // Capture one 150x100 image per zone, divide into 6 sub-areas (3 per row)
                Parallel.ForEach(zones, (zone, state, index) =>
                {
                    var (name, x, y) = zone;

                    // Capture one full 150x100 image for this zone
                    using (var fullZoneBitmap = CaptureFullZoneBitmap(x, y))
                    {
                        // A failed zone is left out of the results, so listeners can receive a
                        // dictionary with only one side, or an empty one.
                        if (fullZoneBitmap == null) return;

                        // Process 2 rows × 3 columns = 6 sub-areas per zone
                        for (int row = 0; row < 2; row++)
                        {
                            for (int col = 0; col < 3; col++)
                            {
                                // LED names run from 1 to 6 across rows, left to right: row 0
                                // gives Left1..Left3 and row 1 gives Left4..Left6.
                                string ledZone = $"{name}{row * 3 + col + 1}";

                                // Extract 50x50 sub-zone from the full bitmap
                                int subZoneX = col * 50;      // 0, 50, or 100 pixels
                                int subZoneY = row * 50;      // 0 or 50 pixels

                                var subZoneColor = ExtractSubZoneColor(fullZoneBitmap, subZoneX, subZoneY, 50, 50);
                                var processedColor = ProcessColor(ledZone, subZoneColor);

                                lock (results)
                                {
                                    results[ledZone] = processedColor.ToHex();
                                }
                            }
                        }
                    }
                });
            }
            else if (_currentPerformanceMode == PerformanceMode.Performance)
            {
                // PERFORMANCE MODE: Top/bottom analysis, 2 LEDs per side
                // Capture one 100x50 image per side, divide vertically (top/bottom)
                Parallel.ForEach(zones, (zone, state, index) =>
                {
                    var (name, x, y) = zone;

                    // Capture one full 100x50 image for this side
                    using (var fullSideBitmap = CaptureFullZoneBitmap(x, y))
                    {
                        if (fullSideBitmap == null) return;

                        // Process 2 vertical sub-areas per side (top and bottom)
                        for (int position = 0; position < 2; position++)
                        {
                            // Assign LED names based on side and position: Top=1, Bottom=2
                            string ledZone = $"{name}{position + 1}";

                            // Extract 100x25 sub-zone (full width, half height)
                            int subZoneX = 0;                    // Always start from left edge
                            int subZoneY = position * 25;        // 0 for top, 25 for bottom

                            var subZoneColor = ExtractSubZoneColor(fullSideBitmap, subZoneX, subZoneY, 100, 25);
                            var processedColor = ProcessColor(ledZone, subZoneColor);

                            lock (results)
                            {
                                results[ledZone] = processedColor.ToHex();
                            }
                        }
                    }
                });
            }
            else
            {
                // DEFAULT MODE: Original sampling behavior with 2 LEDs total (Left, Right)
                Parallel.ForEach(zones, (zone, state, index) =>
                {
                    // Default mode reads the whole sample rectangle as one average per side and
                    // has no sub-zones.
                    var raw = CaptureAndSample((int)index, zone.Item2, zone.Item3);
                    var final = ProcessColor(zone.Item1, raw);
                    lock (results) results[zone.Item1] = final.ToHex();
                });
            }

            // Raised on the capture thread. Handlers that touch UI must marshal to the UI thread
            // themselves.
            OnColorsUpdated?.Invoke(results);
        }

        /// <summary>
        /// Captures one full zone bitmap using BitBlt or legacy method.
        /// Used for quality and performance modes that process sub-zones.
        /// </summary>
        private ZoneCapture? CaptureFullZoneBitmap(int x, int y)
        {
            try
            {
                if (!OperatingSystem.IsWindows()) return CaptureZoneStandIn(x, y);
                return ZoneCapture.Of(_useBitBltCapture ? CaptureFullZoneBitmapBitBlt(x, y) : CaptureFullZoneBitmapLegacy(x, y));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ScreenSampler] Error capturing full zone bitmap: {ex.Message}");
                return null;
            }
        }

        /// <summary>One captured zone: a GDI bitmap on Windows, the stand-in screen's B,G,R rows elsewhere.</summary>
        private sealed record ZoneCapture(Bitmap? Gdi, byte[]? Bgr, int Width) : IDisposable
        {
            public static ZoneCapture? Of(Bitmap? bitmap) => bitmap == null ? null : new(bitmap, null, bitmap.Width);
            public void Dispose() => Gdi?.Dispose();
        }

        /// <summary>
        /// Off Windows the zone comes from the stand-in screen (stubs/MineDorDesktop), counted as the
        /// GDI captures count theirs.
        /// </summary>
        private ZoneCapture? CaptureZoneStandIn(int x, int y)
        {
            try
            {
                var zone = new ZoneCapture(null, MineDor.Desktop.ImageScreen.CaptureBgr24(x, y, _sampleWidth, _sampleHeight), _sampleWidth);
                Interlocked.Increment(ref _successCount);
                return zone;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                Console.WriteLine($"[ScreenSampler] Stand-in capture error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Primary screen capture method using the Windows BitBlt API.
        /// </summary>
        private Bitmap? CaptureFullZoneBitmapBitBlt(int x, int y)
        {
            IntPtr desktopWindow = IntPtr.Zero;
            IntPtr screenDC = IntPtr.Zero;
            IntPtr memoryDC = IntPtr.Zero;
            IntPtr bitmapHandle = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;

            try
            {
                // Get entire desktop device context
                desktopWindow = GetDesktopWindow();
                screenDC = GetWindowDC(desktopWindow);
                if (screenDC == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return null;
                }

                // Create compatible DC and bitmap for the specified zone size
                memoryDC = CreateCompatibleDC(screenDC);
                if (memoryDC == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return null;
                }

                bitmapHandle = CreateCompatibleBitmap(screenDC, _sampleWidth, _sampleHeight);
                if (bitmapHandle == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return null;
                }

                // The previous bitmap is restored in finally so that the memory DC can be deleted
                // with its own default bitmap selected.
                oldBitmap = SelectObject(memoryDC, bitmapHandle);

                // Hardware-accelerated screen capture
                if (!BitBlt(memoryDC, 0, 0, _sampleWidth, _sampleHeight, screenDC, x, y, SRCCOPY))
                {
                    Interlocked.Increment(ref _errorCount);
                    return null;
                }

                // Convert to .NET Bitmap
                var bitmap = Image.FromHbitmap(bitmapHandle);
                Interlocked.Increment(ref _successCount);

                return bitmap;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                Console.WriteLine($"[ScreenSampler] BitBlt capture error: {ex.Message}");
                return null;
            }
            finally
            {
                // Clean up resources
                if (oldBitmap != IntPtr.Zero && memoryDC != IntPtr.Zero)
                    SelectObject(memoryDC, oldBitmap);
                if (bitmapHandle != IntPtr.Zero)
                    DeleteObject(bitmapHandle);
                if (memoryDC != IntPtr.Zero)
                    DeleteDC(memoryDC);
                // The window DC has to be released with the same window handle it was taken from.
                if (screenDC != IntPtr.Zero && desktopWindow != IntPtr.Zero)
                    ReleaseDC(desktopWindow, screenDC);
            }
        }

        /// <summary>
        /// Legacy screen capture using System.Drawing.Graphics.CopyFromScreen().
        /// Used when BitBlt capture is disabled. Slower but HOPEFULLY more compatible.
        /// </summary>
        private Bitmap? CaptureFullZoneBitmapLegacy(int x, int y)
        {
            try
            {
                // Unlike the BitBlt path, this bitmap is 24bpp from the start, and the caller owns
                // it and must dispose it.
                var bmp = new Bitmap(_sampleWidth, _sampleHeight, PixelFormat.Format24bppRgb);
                using var g = Graphics.FromImage(bmp);

                g.Clear(Color.Black);
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CopyFromScreen(x, y, 0, 0, bmp.Size, CopyPixelOperation.SourceCopy);

                Interlocked.Increment(ref _successCount);

                return bmp;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                Console.WriteLine($"[ScreenSampler] Legacy capture error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Extract color from a sub-zone within a larger bitmap
        /// </summary>
        private unsafe ColorResult ExtractSubZoneColor(ZoneCapture zone, int x, int y, int width, int height)
        {
            var bitmapData = zone.Gdi?.LockBits(
                new Rectangle(x, y, width, height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);
            // The stand-in's rows are read in place, as LockBits hands the bitmap's.
            var pinned = zone.Bgr != null ? GCHandle.Alloc(zone.Bgr, GCHandleType.Pinned) : default;

            long totalR = 0, totalG = 0, totalB = 0;
            int pixelCount = 0;

            try
            {
                byte* ptr = bitmapData != null ? (byte*)bitmapData.Scan0 : (byte*)pinned.AddrOfPinnedObject() + (y * zone.Width + x) * 3;
                int stride = bitmapData?.Stride ?? zone.Width * 3;

                // Validate bitmap data: the stride is the whole zone's row, not the sub-zone's
                if (stride <= 0 || stride > zone.Width * 4)
                {
                    return new ColorResult(0, 0, 0);
                }

                // Sample every 3rd pixel for performance
                for (int row = 0; row < height; row += 3)
                {
                    byte* rowPtr = ptr + (row * stride);
                    for (int col = 0; col < width; col += 3)
                    {
                        // 24bpp pixels are stored as B, G, R bytes, hence the reversed order.
                        byte* pixelPtr = rowPtr + (col * 3);
                        totalB += pixelPtr[0];  // Blue
                        totalG += pixelPtr[1];  // Green
                        totalR += pixelPtr[2];  // Red
                        pixelCount++;
                    }
                }
            }
            catch (AccessViolationException avEx)
            {
                Console.WriteLine($"[ScreenSampler] Memory access violation in sub-zone processing: {avEx.Message}");
                return new ColorResult(0, 0, 0);
            }
            finally
            {
                if (bitmapData != null) zone.Gdi!.UnlockBits(bitmapData);
                if (pinned.IsAllocated) pinned.Free();
            }

            if (pixelCount == 0)
            {
                return new ColorResult(0, 0, 0);
            }

            // Calculate average color
            return new ColorResult(
                (int)(totalR / pixelCount),
                (int)(totalG / pixelCount),
                (int)(totalB / pixelCount)
            );
        }

        private ColorResult CaptureAndSample(int zoneIndex, int x, int y)
        {
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    using var zone = CaptureZoneStandIn(x, y);
                    return zone == null ? new ColorResult(0, 0, 0) : ExtractSubZoneColor(zone, 0, 0, zone.Width, zone.Bgr!.Length / 3 / zone.Width);
                }

                // Try BitBlt API first
                if (_useBitBltCapture)
                {
                    var result = CaptureAndSampleBitBlt(zoneIndex, x, y);
                    // Check if BitBlt failed (returns black)
                    if (result.R == 0 && result.G == 0 && result.B == 0)
                    {
                        // This counter is changed from the parallel zone loop without Interlocked,
                        // so the two zones can race on it.
                        _fallbackCount++;
                        // After more than 10 consecutive black results, switch to legacy permanently
                        if (_fallbackCount > 10)
                        {
                            Console.WriteLine("[ScreenSampler] Switching to legacy capture method due to repeated BitBlt failures");
                            _useBitBltCapture = false;
                        }
                        // Always fallback to legacy when BitBlt fails for any reason
                        return CaptureAndSampleLegacy(zoneIndex, x, y);
                    }
                    else
                    {
                        _fallbackCount = 0; // Reset fallback count on success
                        return result;
                    }
                }

                // Fallback to original method
                return CaptureAndSampleLegacy(zoneIndex, x, y);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ScreenSampler] CaptureAndSample error: {ex.Message}");
                return new ColorResult(0, 0, 0);
            }
        }

        /// <summary>
        /// Screen capture using Windows BitBlt API with error handling
        /// </summary>
        private ColorResult CaptureAndSampleBitBlt(int zoneIndex, int x, int y)
        {
            IntPtr desktopWindow = IntPtr.Zero;
            IntPtr screenDC = IntPtr.Zero;
            IntPtr memoryDC = IntPtr.Zero;
            IntPtr bitmapHandle = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;

            try
            {
                // Get desktop device context
                desktopWindow = GetDesktopWindow();
                screenDC = GetWindowDC(desktopWindow);
                if (screenDC == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return new ColorResult(0, 0, 0);
                }

                // Create compatible DC and bitmap
                memoryDC = CreateCompatibleDC(screenDC);
                if (memoryDC == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return new ColorResult(0, 0, 0);
                }

                bitmapHandle = CreateCompatibleBitmap(screenDC, _sampleWidth, _sampleHeight);
                if (bitmapHandle == IntPtr.Zero)
                {
                    Interlocked.Increment(ref _errorCount);
                    return new ColorResult(0, 0, 0);
                }

                oldBitmap = SelectObject(memoryDC, bitmapHandle);

                // BitBlt: Hardware-accelerated screen capture
                if (!BitBlt(memoryDC, 0, 0, _sampleWidth, _sampleHeight, screenDC, x, y, SRCCOPY))
                {
                    Interlocked.Increment(ref _errorCount);
                    return new ColorResult(0, 0, 0);
                }

                // Convert to .NET Bitmap for pixel processing
                var bitmap = Image.FromHbitmap(bitmapHandle);

                try
                {
                    Interlocked.Increment(ref _successCount);
                    // The success count goes up before the pixels are processed, so a stride
                    // rejection or access violation in processing is still counted as a success.
                    return ProcessBitmapPixels(bitmap);
                }
                finally
                {
                    bitmap?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                Console.WriteLine($"[ScreenSampler] BitBlt capture error: {ex.Message}");
                return new ColorResult(0, 0, 0);
            }
            finally
            {
                // Clean up resources
                if (oldBitmap != IntPtr.Zero && memoryDC != IntPtr.Zero)
                    SelectObject(memoryDC, oldBitmap);
                if (bitmapHandle != IntPtr.Zero)
                    DeleteObject(bitmapHandle);
                if (memoryDC != IntPtr.Zero)
                    DeleteDC(memoryDC);
                if (screenDC != IntPtr.Zero && desktopWindow != IntPtr.Zero)
                    ReleaseDC(desktopWindow, screenDC);
            }
        }

        /// <summary>
        /// Legacy screen capture using System.Drawing.Graphics.CopyFromScreen() with enhanced resource management
        /// </summary>
        private ColorResult CaptureAndSampleLegacy(int zoneIndex, int x, int y)
        {
            try
            {
                using var bmp = new Bitmap(_sampleWidth, _sampleHeight, PixelFormat.Format24bppRgb);
                using var g = Graphics.FromImage(bmp);

                // Clear bitmap first to prevent partial image artifacts
                g.Clear(Color.Black);

                try
                {
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CopyFromScreen(x, y, 0, 0, bmp.Size, CopyPixelOperation.SourceCopy);
                }
                catch (System.ComponentModel.Win32Exception w32ex)
                {
                    // Handle Win32 GDI errors specifically
                    Interlocked.Increment(ref _errorCount);
                    Console.WriteLine($"[ScreenSampler] CopyFromScreen failed: {w32ex.Message}, returning black color");
                    return new ColorResult(0, 0, 0);
                }
                catch (ArgumentException argEx)
                {
                    // Handle invalid coordinates
                    Interlocked.Increment(ref _errorCount);
                    Console.WriteLine($"[ScreenSampler] Invalid screen coordinates: {argEx.Message}, returning black color");
                    return new ColorResult(0, 0, 0);
                }

                Interlocked.Increment(ref _successCount);
                return ProcessBitmapPixels(bmp);
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref _errorCount);
                Console.WriteLine($"[ScreenSampler] Legacy capture error: {ex.Message}");
                return new ColorResult(0, 0, 0);
            }
        }

        private unsafe ColorResult ProcessBitmapPixels(Bitmap bmp)
        {
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            long totalR = 0, totalG = 0, totalB = 0;
            int pixelCount = 0;

            try
            {
                byte* ptr = (byte*)data.Scan0;
                int stride = data.Stride;

                // Validate bitmap data
                if (stride <= 0 || stride > data.Width * 4)
                {
                    Console.WriteLine($"[ScreenSampler] Invalid stride detected: {stride}, skipping pixel processing");
                    return new ColorResult(0, 0, 0);
                }

                // Sample every 3rd pixel for performance
                for (int y = 0; y < data.Height; y += 3)
                {
                    byte* row = ptr + (y * stride);
                    for (int x = 0; x < data.Width; x += 3)
                    {
                        byte* pixel = row + (x * 3);
                        totalB += pixel[0];
                        totalG += pixel[1];
                        totalR += pixel[2];
                        pixelCount++;
                    }
                }
            }
            catch (AccessViolationException avEx)
            {
                Console.WriteLine($"[ScreenSampler] Memory access violation in pixel processing: {avEx.Message}");
                return new ColorResult(0, 0, 0);
            }
            finally
            {
                bmp.UnlockBits(data);
            }

            if (pixelCount == 0)
            {
                return new ColorResult(0, 0, 0);
            }

            return new ColorResult(
                (int)(totalR / pixelCount),
                (int)(totalG / pixelCount),
                (int)(totalB / pixelCount)
            );
        }

        /// <summary>
        /// Adaptive smoothing: averages the recent history of a zone
        /// </summary>
        private ColorResult ApplyAdaptiveSmoothing(string zone, ColorResult current, ColorResult previous)
        {
            // Determine smoothing window size based on smoothing factor
            int windowSize = _smoothingFactor switch
            {
                <= 25 => 1, // No smoothing - instant response
                <= 50 => 2, // Light smoothing
                <= 75 => 3, // Medium smoothing  
                _ => 4       // Maximum smoothing
            };

            // Get or create history for this zone
            if (!_smoothingHistory.TryGetValue(zone, out var history))
            {
                history = new Queue<ColorResult>();
                _smoothingHistory[zone] = history;
            }

            // Add current color to history
            history.Enqueue(current);

            // Maintain window size
            while (history.Count > windowSize)
            {
                history.Dequeue();
            }

            // Calculate average from history
            var historyArray = history.ToArray();
            int avgR = 0, avgG = 0, avgB = 0;

            // The history holds between 1 and 4 entries, each channel at most 255, so int sums
            // cannot overflow. The division truncates, for example (10+11)/2 = 10.
            for (int i = 0; i < historyArray.Length; i++)
            {
                avgR += historyArray[i].R;
                avgG += historyArray[i].G;
                avgB += historyArray[i].B;
            }

            avgR /= historyArray.Length;
            avgG /= historyArray.Length;
            avgB /= historyArray.Length;

            return new ColorResult(avgR, avgG, avgB);
        }

        // Work in 0-255 space to avoid rounding errors
        private ColorResult ProcessColor(string zone, ColorResult raw)
        {
            // Apply vibrancy to the raw color
            var vibrant = ApplyVibrancyWithLEDTuning(raw);

            if (!_prevSmoothed8Bit.TryGetValue(zone, out var prev))
            {
                // First frame - apply quantization immediately
                var quantized = QuantizeToLEDLevels(vibrant);
                // The stored value is the vibrancy-adjusted 0..255 colour, not the quantized one,
                // because later frames measure change and blend in that space. Balanced fading is
                // not applied to this first frame.
                _prevSmoothed8Bit[zone] = vibrant;
                return quantized;
            }

            // Apply adaptive smoothing - but do it on the full-color values first
            var newSmoothed = ApplyAdaptiveSmoothing(zone, vibrant, prev);

            // RESPONSIVENESS: Check for significant color changes first, even if smoothing factor is low
            // This ensures color changes are always applied, improving responsiveness
            int colorChange = Math.Abs(newSmoothed.R - prev.R) +
                              Math.Abs(newSmoothed.G - prev.G) +
                              Math.Abs(newSmoothed.B - prev.B);

            // Skip LED update only if color change is insignificant
            if (colorChange < Deadband && colorChange < 20)
            {
                // Change is measured against the stored unquantized colour, and that stored colour
                // is left as it is here. Slow drifts of under 2 per frame therefore add up until
                // they cross the limit. The history queue has still taken in the current frame.
                return QuantizeToLEDLevels(prev);
            }

            // Quantize the smoothed color to LED levels only once
            var quantizedFinal = QuantizeToLEDLevels(newSmoothed);

            // BALANCED FADE TO BLACK: Only adjust when colors are extremely dark
            var finalColor = ApplyBalancedFading(quantizedFinal);
            // Store smoothed values for trail effect
            _prevSmoothed8Bit[zone] = newSmoothed;
            return finalColor;
        }
        /// <summary>
        /// Apply fading that keeps very dark colors at a minimum visible level
        /// </summary>
        private ColorResult ApplyBalancedFading(ColorResult color)
        {
            // This runs on quantized LED levels (0..63), so the threshold of 3 applies to LED
            // levels, not 0..255 values.
            int maxChannel = Math.Max(Math.Max(color.R, color.G), color.B);
            
            // If any channel reaches the threshold, no fading needed
            if (maxChannel >= FadeToBlackThreshold)
            {
                return color;
            }
            
            // Check if all channels are at the minimum level
            if (color.R == 1 && color.G == 1 && color.B == 1)
            {
                // All channels at the minimum visible level
                return new ColorResult(1, 1, 1);
            }
            
            // If any channel is 0, lift it to the minimum visible level
            if (color.R == 0 || color.G == 0 || color.B == 0)
            {
                // When any channel is 0, ensure all channels have at least 1 (minimum visual floor)
                return new ColorResult(Math.Max(1, color.R), Math.Max(1, color.G), Math.Max(1, color.B));
            }
            
            // Default: preserve the color as-is (let it return the dark color)
            return color;
        }
        
        private ColorResult ApplyVibrancyWithLEDTuning(ColorResult color)
        {
            // LED-optimized vibrancy that prevents washed-out whites
            // UI maps vibrancy directly to 0-100 range
            double safeVibrancy = Math.Clamp(_vibrancy / LedColorRange, 0.1, 2.5);

            // Convert to normalized RGB (0-1 range)
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;

            // Calculate luminance and saturation
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;

            double saturation = max == 0 ? 0 : delta / max;

            // Straightforward vibrancy enhancement for better color accuracy
            if (saturation < 0.2 && max < 0.8)
            {
                // Very low saturation and brightness - fade toward black
                double fadeFactor = saturation / 0.2;
                r *= fadeFactor;
                g *= fadeFactor;
                b *= fadeFactor;
            }
            else
            {
                // Standard vibrancy enhancement - direct application
                double avg = (r + g + b) / 3;
                // This pushes each channel away from the pixel's mean. With a multiplier of 2,
                // (0.6, 0.3, 0.3) has a mean of 0.4 and becomes (0.8, 0.2, 0.2). Channels can
                // leave the 0..1 range, which the steps below handle.
                r = avg + (r - avg) * safeVibrancy;
                g = avg + (g - avg) * safeVibrancy;
                b = avg + (b - avg) * safeVibrancy;
            }

            // Prevent over-brightness that would be quantized to same level
            double currentMax = Math.Max(r, Math.Max(g, b));
            if (currentMax > 1.0)
            {
                // Rescaling all three channels keeps the hue when a channel goes above 1, instead
                // of clipping only that channel.
                double scaleFactor = 1.0 / currentMax;
                r *= scaleFactor;
                g *= scaleFactor;
                b *= scaleFactor;
            }

            // Keep very dark results visible by preserving part of the original color
            if (r < 0.02 && g < 0.02 && b < 0.02)
            {
                double originalMax = Math.Max(Math.Max(color.R, color.G), color.B) / 255.0;
                if (originalMax > 0)
                {
                    // This brings back a faint copy of the input whose brightest channel is about
                    // 0.02 (around 5 of 255). For example, an input max of 40/255 gives a factor
                    // of 0.02/0.157 ≈ 0.127.
                    double preserveFactor = 0.02 / originalMax;
                    r = Math.Max(r, color.R / 255.0 * preserveFactor);
                    g = Math.Max(g, color.G / 255.0 * preserveFactor);
                    b = Math.Max(b, color.B / 255.0 * preserveFactor);
                }
                else
                {
                    // Pure black preservation
                    r = 0;
                    g = 0;
                    b = 0;
                }
            }

            // Convert back to 0-255 with clamping
            return new ColorResult(
                Math.Clamp((int)(r * 255), 0, 255),
                Math.Clamp((int)(g * 255), 0, 255),
                Math.Clamp((int)(b * 255), 0, 255)
            );
        }

        /// <summary>
        /// Quantize colors to match Solralia LED brightness levels more directly.
        /// This ensures visible color changes rather than maintaining 0-255 precision that LEDs cannot show.
        /// </summary>
        private ColorResult QuantizeToLEDLevels(ColorResult color)
        {
            return new ColorResult(
                QuantizeToLEDLevels(color.R),
                QuantizeToLEDLevels(color.G),
                QuantizeToLEDLevels(color.B)
            );
        }

        private int QuantizeToLEDLevels(int colorValue)
        {
            // Quantize to the LED's 0-63 brightness levels
            
            // Clamp and validate
            colorValue = Math.Clamp(colorValue, 0, 255);
            
            // Special case: anything above zero should get at least one LED level
            // This preserves dark colors rather than blacking them out
            if (colorValue == 0) return 0; // True blacks stay black
            
            // Maps 1..255 onto 0..63, rounding to the nearest level, so 128 becomes
            // round(128/255*63) = round(31.6) = 32, and 255 becomes 63. ToHex then prints these
            // 0..63 levels as two hex digits, not 0..255 colour bytes.
            int ledValue = (int)Math.Round((colorValue / 255.0) * (LedBrightnessLevels - 1));
            ledValue = Math.Clamp(ledValue, 0, LedBrightnessLevels - 1);
            
            // If colorValue > 0 but mapped to 0, force it to 1 to preserve dark colors
            if (ledValue == 0 && colorValue > 0)
            {
                ledValue = 1; // Minimum visible dark level
            }
            
            return ledValue;
        }

        public void Dispose()
        {
            if (_disposed) return;
            Stop();
            _disposed = true;
        }

        /// <summary>
        /// Sets the internal state of ScreenSamplerService for the smoothingFactor and vibrancy
        /// used for real time logic.
        /// </summary>
        public void SetParameters(double smoothingFactor, double vibrancy)
        {            
            _smoothingFactor = Math.Clamp(smoothingFactor, 0.0, LedColorRange);
            _vibrancy = Math.Clamp(vibrancy, 0.0, 300.0);
        }


        public void SetPerformanceMode(PerformanceMode performanceMode)
        {
            if (_currentPerformanceMode != performanceMode)
            {
                // Clear smoothing history when performance mode changes to prevent old smoothed values
                // from being blended with new zone configurations, which would artificially change colors
                _prevSmoothed8Bit.Clear();
                _smoothingHistory.Clear();
                Console.WriteLine($"[ScreenSampler] Cleared smoothing history due to performance mode change");
            }
            
            _currentPerformanceMode = performanceMode;

            // Sample sizes must match the sub-zone offsets used in Poll: Quality uses 3x2 areas of
            // 50x50 from 150x100, and Performance uses two 100x25 halves from 100x50.
            switch (performanceMode)
            {
                case PerformanceMode.Default:
                    _sampleWidth = 100;
                    _sampleHeight = 50;
                    break;
                case PerformanceMode.Performance:
                    _sampleWidth = 100;
                    _sampleHeight = 50;
                    break;
                case PerformanceMode.Quality:
                    _sampleWidth = 150;
                    _sampleHeight = 100;
                    break;
            }
            Console.WriteLine($"[ScreenSampler] Performance mode set to: {performanceMode} (zone size: {_sampleWidth}x{_sampleHeight})");
        }

        /// <summary>
        /// Sets the screen capture method for the ScreenSamplerService.
        /// </summary>
        public void SetCaptureMethod(bool useBitBlt)
        {
            _useBitBltCapture = useBitBlt;

            // Reset fallback count when explicitly changing method
            _fallbackCount = 0;

            Console.WriteLine($"[ScreenSampler] Capture method set to: {(useBitBlt ? "BitBlt API" : "Legacy Graphics.CopyFromScreen")}");
        }

        /// <summary>
        /// Reports a write error to trigger dynamic polling slowdown
        /// </summary>
        public void ReportWriteError()
        {
            Interlocked.Increment(ref _errorCount);
            // Any error resets the success streak, so recovery needs five unbroken successes
            // counted from this point.
            Interlocked.Exchange(ref _successCount, 0); // Reset success count on error

            lock (_pollingRateLock)
            {
                _lastErrorTime = DateTime.UtcNow;

                // Linear slowdown based on error count
                int errors = _errorCount;
                // Each error adds 0.5x, capped at 4x: one error gives 1.5x, so a base of 25
                // becomes 37 ms, and six or more errors give 4x. The error count also includes
                // capture failures, not only write errors.
                double slowdownFactor = Math.Min(1.0 + (errors * 0.5), 4.0); // Linear: 1x to 4x (max cap)
                int newRate = Math.Min((int)(_basePollingRate * slowdownFactor), _maxPollingRate);

                if (newRate != _currentPollingRate)
                {
                    _currentPollingRate = newRate;
                    UpdatePollingTimer();
                    Console.WriteLine($"[ScreenSampler] Write error #{errors} detected, increasing polling rate to {_currentPollingRate}ms");
                }
            }
        }

        /// <summary>
        /// Reports a successful write to potentially restore polling rate
        /// </summary>
        public void ReportWriteSuccess()
        {
            Interlocked.Increment(ref _successCount);

            lock (_pollingRateLock)
            {
                // Reset linear slowdown when connection improves
                // Require 5 consecutive successes to avoid rapid oscillation
                int successes = _successCount;
                // Capture successes also add to _successCount, so the threshold can be reached
                // without five write successes.
                if (successes >= 5 && _currentPollingRate > _minPollingRate)
                {
                    // Gradually restore polling rate
                    int newRate = Math.Max(_currentPollingRate / 2, _minPollingRate);

                    if (newRate != _currentPollingRate)
                    {
                        _currentPollingRate = newRate;
                        UpdatePollingTimer();
                        Console.WriteLine($"[ScreenSampler] {successes} consecutive successes, reducing polling rate to {_currentPollingRate}ms");
                    }

                    // If we've fully restored, reset error count so system can slow down again if needed
                    if (_currentPollingRate == _minPollingRate)
                    {
                        Interlocked.Exchange(ref _errorCount, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the polling timer interval to match current polling rate
        /// </summary>
        private void UpdatePollingTimer()
        {
            // Before Start, or after Stop, only the field changes. The running timer picks up the
            // new interval only while it is enabled.
            if (_pollTimer?.Enabled == true)
            {
                _pollTimer.Interval = _currentPollingRate;
            }
        }

        /// <summary>
        /// Resets polling rate to base rate and clears error counters
        /// </summary>
        public void ResetPollingRate()
        {
            Interlocked.Exchange(ref _errorCount, 0);
            Interlocked.Exchange(ref _successCount, 0);

            lock (_pollingRateLock)
            {
                _currentPollingRate = _basePollingRate;
                _lastErrorTime = DateTime.MinValue;
                UpdatePollingTimer();
                Console.WriteLine($"[ScreenSampler] Polling rate reset to base rate: {_currentPollingRate}ms");
            }
        }

        /// <summary>
        /// Resets error count to allow faster recovery from polling slowdown
        /// </summary>
        public void ResetErrorCount()
        {
            Interlocked.Exchange(ref _errorCount, 0);

            lock (_pollingRateLock)
            {
                _lastErrorTime = DateTime.MinValue;
                Console.WriteLine("[ScreenSampler] Error count reset, system can now recover faster");
            }
        }

        /// <summary>
        /// Updates the base polling rate and recalculates dynamic polling bounds
        /// </summary>
        /// <param name="newBaseRate">New base polling rate in milliseconds</param>
        public void UpdateBasePollingRate(int newBaseRate)
        {
            lock (_pollingRateLock)
            {
                bool atMinimum = _currentPollingRate == _minPollingRate;
                _basePollingRate = newBaseRate;
                _minPollingRate = newBaseRate;
                _maxPollingRate = Math.Max(newBaseRate * 4, 200); // Max 4x base rate or 200ms

                // Adjust current rate if it's currently at minimum
                if (atMinimum)
                {
                    _currentPollingRate = newBaseRate;
                    UpdatePollingTimer();
                }

                Console.WriteLine($"[ScreenSampler] Base polling rate updated to: {_basePollingRate}ms");
            }
        }

        /// <summary>
        /// Configures dynamic polling parameters
        /// </summary>
        /// <param name="maxPollingRate">Maximum polling interval in milliseconds</param>
        /// <param name="successThreshold">Number of consecutive successes before polling rate can increase</param>
        public void ConfigureDynamicPolling(int maxPollingRate = 200, int successThreshold = 5)
        {
            lock (_pollingRateLock)
            {
                // The ceiling is kept at least twice the base. The success threshold is only
                // logged; recovery always uses 5.
                _maxPollingRate = Math.Max(maxPollingRate, _basePollingRate * 2);
                Console.WriteLine($"[ScreenSampler] Dynamic polling configured - Max rate: {_maxPollingRate}ms, Success threshold: {successThreshold}");
            }
        }

        public readonly record struct ColorResult(int R, int G, int B)
        {
            /// <summary>
            /// Each component prints as at least two hex digits. Values in 0..255 give a
            /// 6-character string with no '#' prefix.
            /// </summary>
            public string ToHex() => $"{R:X2}{G:X2}{B:X2}";
        }
    }
}
