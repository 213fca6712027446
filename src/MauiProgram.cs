/*
 * Builds the MAUI app: the App class, barcode scanning, the community toolkit, Sentry error
 * reporting with every trace sampled, two fonts, and the biometric service.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using BarcodeScanning;
using Plugin.Maui.Biometric;
using Sentry.Maui;


namespace EvveLin;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder(true);
        builder
            .UseMauiApp<App>()
            .UseBarcodeScanning()
            .UseMauiCommunityToolkit()
            .UseSentry(options =>
            {
                options.Dsn = "YOUR_SENTRY_DSN";

                options.Debug = true; 

                options.TracesSampleRate = 1.0;
            })
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSansRegular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSansSemibold.ttf", "OpenSansSemibold");
               
            });
        // Registers the plugin's shared Default instance, so injected IBiometric consumers use the
        // same object that LoginPage reaches through the static Default.
        builder.Services.AddSingleton<IBiometric>(BiometricAuthenticationService.Default);
        return builder.Build();
    }
}
