using System;
using System.Threading.Tasks;

namespace MineDor.Services;

/// <summary>
/// Application settings backed by encrypted storage, with built-in defaults
/// </summary>
public static class SecureAppSettings
{
    private const string SolraliaApiKeyKey = "Solralia_ApiKey";
    private const string SentryDsnKey = "Sentry_Dsn";
    private const string SolraliaApiUrlKey = "Solralia_ApiUrl";
    private const string AppUpdateUrlKey = "App_UpdateUrl";

    #region Constants & Static Properties

    /// <summary>
    /// These setters are public, but every reload overwrites whatever was assigned here with the
    /// stored value or the fallback.
    /// </summary>
    public static string SolraliaApiUrl { get; set; }
    public static string SolraliaApiKey { get; set; }
    public static string SentryDsn { get; private set; }
    public static bool SentryEnabled { get; private set; }
    public static string AppUpdateUrl { get; private set; }

    #endregion

    #region Static Constructor

    /// <summary>
    /// Runs on first access to any member, so the values are loaded from storage before anything
    /// reads them.
    /// </summary>
    static SecureAppSettings()
    {
        LoadSecureConfiguration();
    }

    #endregion

    #region Configuration Loading

    /// <summary>
    /// Load configuration from secure storage with fallback to embedded defaults
    /// </summary>
    private static void LoadSecureConfiguration()
    {
        try
        {
            // Try to load from secure storage first
            var apiKey = SecureConfigService.GetSecureValue(SolraliaApiKeyKey);
            var sentryDsn = SecureConfigService.GetSecureValue(SentryDsnKey);
            var apiUrl = SecureConfigService.GetSecureValue(SolraliaApiUrlKey);

            // GetSecureValue returns an empty string for a missing key, and SetEnvironmentDefaults
            // treats that as unset, so the built-in fallback is used.
            SetEnvironmentDefaults(apiKey, sentryDsn, apiUrl);
            // Secure storage may name another update feed (a local one, to try an update).
            if (SecureConfigService.GetSecureValue(AppUpdateUrlKey) is { Length: > 0 } updateUrl) AppUpdateUrl = updateUrl;
        }
        catch (Exception ex)
        {
            App.LoggingService?.LogError("Failed to load secure configuration", ex);
            // If storage cannot be read, every value falls back to its built-in default.
            SetEnvironmentDefaults("", "", "");
        }
    }

    /// <summary>
    /// Set environment-based defaults for configuration
    /// </summary>
    private static void SetEnvironmentDefaults(string apiKey, string sentryDsn, string apiUrl)
    {
        // Environment-based configuration (production defaults)
        SolraliaApiUrl = !string.IsNullOrEmpty(apiUrl) 
            ? apiUrl 
            : "https://device-api.example/api/";

        // The built-in update feed; LoadSecureConfiguration takes another from storage (App_UpdateUrl).
        AppUpdateUrl = "https://app-updates.example/Applications/MineDor/prod/";

        // Load API key from SecureConfigService with fallback
        SolraliaApiKey = !string.IsNullOrEmpty(apiKey) 
            ? apiKey 
            : "YOUR_API_KEY";

        // Load Sentry DSN from SecureConfigService with fallback
        SentryDsn = !string.IsNullOrEmpty(sentryDsn) 
            ? sentryDsn 
            : "YOUR_SENTRY_DSN";

        // Only a real DSN (an absolute URL) turns Sentry on; the placeholder above is none, nor is
        // the placeholder once the encryption screen has stored it back.
        SentryEnabled = Uri.TryCreate(SentryDsn, UriKind.Absolute, out _);
    }

    #endregion

    #region Configuration Management

    /// <summary>
    /// Update configuration values securely
    /// </summary>
    public static void UpdateSecureConfiguration(string apiKey = null, string sentryDsn = null, string apiUrl = null)
    {
        try
        {
            // Null or empty arguments leave the stored value unchanged, so this method cannot
            // clear a value. Use ClearSecureConfiguration for that.
            if (!string.IsNullOrEmpty(apiKey))
            {
                SecureConfigService.SetSecureValue(SolraliaApiKeyKey, apiKey);
            }

            if (!string.IsNullOrEmpty(sentryDsn))
            {
                SecureConfigService.SetSecureValue(SentryDsnKey, sentryDsn);
            }

            if (!string.IsNullOrEmpty(apiUrl))
            {
                SecureConfigService.SetSecureValue(SolraliaApiUrlKey, apiUrl);
            }

            // Reload configuration
            LoadSecureConfiguration();

            App.LoggingService?.LogInfo("Secure configuration updated successfully");
        }
        catch (Exception ex)
        {
            App.LoggingService?.LogError("Failed to update secure configuration", ex);
        }
    }

    /// <summary>
    /// Clear all secure configuration
    /// </summary>
    public static void ClearSecureConfiguration()
    {
        try
        {
            // Each removal writes the file only if that key was present.
            SecureConfigService.RemoveSecureValue(SolraliaApiKeyKey);
            SecureConfigService.RemoveSecureValue(SentryDsnKey);
            SecureConfigService.RemoveSecureValue(SolraliaApiUrlKey);

            // Reload with defaults
            LoadSecureConfiguration();

            App.LoggingService?.LogInfo("Secure configuration cleared");
        }
        catch (Exception ex)
        {
            App.LoggingService?.LogError("Failed to clear secure configuration", ex);
        }
    }

    /// <summary>
    /// Export secure configuration for backup
    /// </summary>
    public static async Task ExportSecureConfigurationAsync(string filePath)
    {
        await SecureConfigService.ExportSecureConfigAsync(filePath);
    }

    /// <summary>
    /// Import secure configuration from backup
    /// </summary>
    public static async Task ImportSecureConfigurationAsync(string filePath)
    {
        await SecureConfigService.ImportSecureConfigAsync(filePath);
        // Reload so the properties pick up the imported values.
        LoadSecureConfiguration();
    }

    #endregion
}
