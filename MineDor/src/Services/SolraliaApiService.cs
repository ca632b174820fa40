using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using MineDor.Models;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;

namespace MineDor.Services;

/// <summary>
/// The cloud API client, with the calls the view models make. Each call goes to
/// SecureAppSettings.SolraliaApiUrl (read at call time, so the Encryption screen's change applies at
/// once) with SecureAppSettings.SolraliaApiKey in the key header. The paths are those of the server's
/// contracts (Solralia.Common: IFirmwareUpdateService v3, IUserProductService v2). "No update" and
/// "not registered" come back as null and false; any other failure (a refused key, an unreachable
/// server) throws, and the callers log or show it as they do any API failure.
/// </summary>
public static class SolraliaApiService
{
    public const string ApiKeyHeader = "X-Api-Key";
    private const string LatestFirmwareByMacPath = "v3/FirmwareUpdate/GetLatestFirmwareUpdateByMac/";
    private const string LatestFirmwareByProductPath = "v3/FirmwareUpdate/GetLatestByProduct/";
    private const string UserProductByMacPath = "v2/UserProduct/GetByMAC/";
    private const string UserProductPath = "v2/UserProduct";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>The latest firmware for the product registered under this MAC; the request carries the device's MCU version.</summary>
    public static Task<FirmwareUpdateResponseDto?> GetLatestFirmwareUpdate(string macAddress, FirmwareUpdateRequest request) =>
        ReadFirmware(Send(HttpMethod.Post, LatestFirmwareByMacPath + Uri.EscapeDataString(macAddress), request));

    public static Task<FirmwareUpdateResponseDto?> GetLatestFirmwareUpdateByProduct(int productId) =>
        ReadFirmware(Send(HttpMethod.Get, LatestFirmwareByProductPath + productId));

    public static async Task<bool> IsProductRegistered(string macAddress)
    {
        using var response = await Send(HttpMethod.Get, UserProductByMacPath + Uri.EscapeDataString(macAddress));
        if (response.StatusCode == HttpStatusCode.NotFound) return false;
        response.EnsureSuccessStatusCode();
        return true;
    }

    /// <summary>Creates the user product; its fields are those of the server's CreateUserProductRequest.</summary>
    public static async Task<bool> RegisterProduct(DeviceRegistrationRequest request)
    {
        using var response = await Send(HttpMethod.Post, UserProductPath, request);
        return response.IsSuccessStatusCode;
    }

    private static async Task<FirmwareUpdateResponseDto?> ReadFirmware(Task<HttpResponseMessage> sending)
    {
        using var response = await sending;
        if (response.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.NotFound) return null;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<FirmwareUpdateResponseDto>();
    }

    private static Task<HttpResponseMessage> Send(HttpMethod method, string path, object? body = null)
    {
        var message = new HttpRequestMessage(method, new Uri(new Uri(SecureAppSettings.SolraliaApiUrl), path));
        message.Headers.Add(ApiKeyHeader, SecureAppSettings.SolraliaApiKey);
        if (body != null) message.Content = JsonContent.Create(body, body.GetType());
        return Http.SendAsync(message);
    }
}
