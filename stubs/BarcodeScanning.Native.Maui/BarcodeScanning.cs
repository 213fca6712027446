// Stand-in for the BarcodeScanning.Native.Maui package, which no registry here serves. The camera is
// the phone's: the phone stand-in hands this view the text of a code it sees through See().
namespace BarcodeScanning;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
}

public class BarcodeResult
{
    public string DisplayValue { get; init; } = "";
}

public class OnDetectionFinishedEventArg : EventArgs
{
    public BarcodeResult[] BarcodeResults { get; init; } = [];
}

public class CameraView : View
{
    public static readonly BindableProperty CameraEnabledProperty =
        BindableProperty.Create(nameof(CameraEnabled), typeof(bool), typeof(CameraView), false);

    public bool CameraEnabled
    {
        get => (bool)GetValue(CameraEnabledProperty);
        set => SetValue(CameraEnabledProperty, value);
    }

    public event EventHandler<OnDetectionFinishedEventArg>? OnDetectionFinished;

    /// <summary>The camera sees a code holding text; it is reported only while the camera is on.</summary>
    public bool See(string text)
    {
        if (!CameraEnabled)
            return false;
        OnDetectionFinished?.Invoke(this, new OnDetectionFinishedEventArg { BarcodeResults = [new BarcodeResult { DisplayValue = text }] });
        return true;
    }
}
