using MineDor.Models;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;

namespace MineDor.Services;

/// <summary>
/// The cloud API client, with the calls the view models make. Its HTTP paths and key header are not
/// in the repo yet: until they are defined (the cloud API issue), each call reports that it cannot
/// reach the API, and the callers log or show that as they do any API failure.
/// </summary>
public static class SolraliaApiService
{
    private static NotSupportedException NotConnected() =>
        new($"The cloud API client is not connected ({SecureAppSettings.SolraliaApiUrl}).");

    public static Task<FirmwareUpdateResponseDto?> GetLatestFirmwareUpdate(string macAddress, FirmwareUpdateRequest request) =>
        Task.FromException<FirmwareUpdateResponseDto?>(NotConnected());

    public static Task<FirmwareUpdateResponseDto?> GetLatestFirmwareUpdateByProduct(int productId) =>
        Task.FromException<FirmwareUpdateResponseDto?>(NotConnected());

    public static Task<bool> IsProductRegistered(string macAddress) => Task.FromException<bool>(NotConnected());

    public static Task<bool> RegisterProduct(DeviceRegistrationRequest request) => Task.FromException<bool>(NotConnected());
}
