// Stand-in for the cloud API (not the real server): a small web app on 127.0.0.1 with the calls
// MineDor makes, on the contracts and DTOs of Solralia.Common (IFirmwareUpdateService v3,
// IUserProductService v2). Its data: the registrations made while it runs, and the firmware releases
// in its folder (<DataFolder>/firmware/<productId>/<name>_<version>.<ext>), which it also serves for
// download. Every /api call needs the key (--ApiKey) in the X-Api-Key header; a wrong one gets 401.
//   dotnet run --project stubs/SolraliaApi -- --urls http://127.0.0.1:5077 --ApiKey <key> [--DataFolder <dir>]
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Extensions.FileProviders;
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.DTO.v3.Firmware;
using Solralia.Common.Models.DTO.v3.Firmware.Requests;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string apiKey = app.Configuration["ApiKey"] ?? throw new InvalidOperationException("Start with --ApiKey <key>.");
string firmwareFolder = Path.GetFullPath(Path.Combine(app.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data"), "firmware"));
Directory.CreateDirectory(firmwareFolder);
var registrations = new List<UserProductModel>();

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/api") && context.Request.Headers["X-Api-Key"] != apiKey)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(firmwareFolder),
    RequestPath = "/firmware",
    ServeUnknownFileTypes = true
});

UserProductModel? Registration(string mac)
{
    lock (registrations) return registrations.LastOrDefault(r => string.Equals(r.MacAddress, mac, StringComparison.OrdinalIgnoreCase));
}

// The newest release in the product's folder, by the version its file name ends with.
IResult Latest(HttpRequest request, int productId)
{
    var folder = Path.Combine(firmwareFolder, productId.ToString());
    var releases = Directory.Exists(folder)
        ? Directory.GetFiles(folder).Select(file => (file, version: Version.TryParse(Path.GetFileNameWithoutExtension(file).Split('_')[^1], out var v) ? v : null))
            .Where(r => r.version != null).OrderByDescending(r => r.version).ToList()
        : [];
    if (releases.Count == 0) return Results.NoContent();
    var (path, version) = releases[0];
    var name = Path.GetFileName(path);
    return Results.Ok(new FirmwareUpdateResponseDto
    {
        ProductId = productId,
        Version = version!.ToString(),
        Status = "Released",
        UpdateType = "Manual",
        Title = $"Firmware {version}",
        DateAvailable = File.GetLastWriteTimeUtc(path),
        Files =
        [
            new FirmwareUpdateFileDto
            {
                Component = "MCU",
                FileType = Path.GetExtension(name).TrimStart('.'),
                VersionIdentifier = version.ToString(),
                Sha256Hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))),
                Filesize = (int)new FileInfo(path).Length,
                DownloadUrl = $"{request.Scheme}://{request.Host}/firmware/{productId}/{Uri.EscapeDataString(name)}",
                InstallOrder = 1,
                Dependencies = []
            }
        ],
        CatchupUpdates = [],
        ReleaseNotes = []
    });
}

// IFirmwareUpdateService.GetLatestFirmwareUpdateByMac: the latest release of the product registered
// under the MAC; the request's MCU version is recorded on the registration.
app.MapPost("/api/v3/FirmwareUpdate/GetLatestFirmwareUpdateByMac/{mac}", (string mac, FirmwareVersionsPayload versions, HttpRequest request) =>
{
    var registration = Registration(mac);
    if (registration == null) return Results.NotFound();
    registration.LastDetectedPrimaryFirmwareVersion = versions.MCU;
    registration.LastCheckedForFirmwareUpdates = DateTimeOffset.UtcNow;
    return Latest(request, registration.ProductId);
});

// IFirmwareUpdateService.GetLatestByProduct
app.MapGet("/api/v3/FirmwareUpdate/GetLatestByProduct/{productId:int}", (int productId, HttpRequest request) => Latest(request, productId));

// IUserProductService.Get, GetByMAC and Create
app.MapGet("/api/v2/UserProduct", () => { lock (registrations) return registrations.ToList(); });
app.MapGet("/api/v2/UserProduct/GetByMAC/{mac}", (string mac) => Registration(mac) is { } found ? Results.Ok(found) : Results.NotFound());
app.MapPost("/api/v2/UserProduct", (CreateUserProductRequest create) =>
{
    if (create.MacAddress == null || !Regex.IsMatch(create.MacAddress, "^(([0-9A-Fa-f]{2}-){5}[0-9A-Fa-f]{2})$") || string.IsNullOrEmpty(create.SerialNumber))
        return Results.BadRequest("MAC address (AA-BB-CC-DD-EE-FF) and serial number are required.");
    lock (registrations)
    {
        var model = new UserProductModel
        {
            Id = registrations.Count + 1,
            UserId = create.UserId,
            ProductId = create.ProductId,
            MacAddress = create.MacAddress,
            SerialNumber = create.SerialNumber,
            PurchaseStore = create.PurchaseStore ?? "",
            RegisteredOnDeviceOsId = create.RegisteredOnDeviceOsId,
            LastCheckedForFirmwareUpdates = create.LastCheckedForFirmwareUpdates,
            LastDetectedPrimaryFirmwareVersion = create.LastDetectedPrimaryFirmwareVersion,
            DateCreated = DateTimeOffset.UtcNow
        };
        registrations.Add(model);
        return Results.Created($"/api/v2/UserProduct/{model.Id}", model);
    }
});

app.Run();
