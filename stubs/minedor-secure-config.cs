// Points MineDor at a cloud API (such as stubs/SolraliaApi) without its Encryption tab, which shows only
// in developer mode: writes the API's URL and key into the app's secure_config.json (~/.config/MineDor,
// %APPDATA%\MineDor on Windows), encrypted by the app's own SecureAppSettings/SecureConfigService; an
// optional third argument is the app update feed (App_UpdateUrl). Not AOT: the app's JSON takes reflection.
//   dotnet run stubs/minedor-secure-config.cs -- http://127.0.0.1:5077/api/ local-key [feed]
#:project ../MineDor/MineDor.csproj
#:property PublishAot=false

MineDor.Services.SecureAppSettings.UpdateSecureConfiguration(apiKey: args[1], apiUrl: args[0]);
if (args.Length > 2) MineDor.Services.SecureConfigService.SetSecureValue("App_UpdateUrl", args[2]);
Console.WriteLine($"{args[0]} and its key written to {Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MineDor", "secure_config.json")}");
