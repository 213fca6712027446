// Stand-in for the Sentry.Maui package, which no registry here serves. The error-reporting service
// can't be had: it takes the options and sends nothing.
namespace Sentry.Maui;

public class SentryMauiOptions
{
    public string? Dsn { get; set; }
    public bool Debug { get; set; }
    public double? TracesSampleRate { get; set; }
}

public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
    {
        configureOptions(new SentryMauiOptions());
        return builder;
    }
}
