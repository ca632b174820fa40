// Stand-in for the speaker's serial bootloader (not the real one); see Bootloader.cs.
//   MineDorBootloader make-image <version> <file>   writes a stand-in firmware image
//   MineDorBootloader [--stop-after <bytes>]         opens the port and flashes one image
using MineDorBootloader;

if (args is ["make-image", var version, var file])
{
    File.WriteAllBytes(file, FirmwareImage.Make(version));
    return 0;
}

int stopAfter = args is ["--stop-after", var n] ? int.Parse(n) : -1;
var flashed = Bootloader.Run(stopAfter);
Console.WriteLine(flashed != null ? $"flashed {flashed}" : "no image flashed");
return flashed != null ? 0 : 1;
