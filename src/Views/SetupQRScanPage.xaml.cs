using Microsoft.Maui.ApplicationModel;
using BarcodeScanning;
namespace EvveLin.Views;

public partial class SetupQRScanPage : ContentPage
{
    public SetupQRScanPage()
    {
        InitializeComponent();
        Shell.SetNavBarIsVisible(this, false);
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The permission and site prompts are queued to the main thread and awaited there, so the
        // colour and visibility lines below run before any alert is shown.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Check and request camera permission
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
                if (status != PermissionStatus.Granted)
                {
                    await DisplayAlert("Camera Permission Required", "Please enable camera permission to scan the QR code", "OK");
                    AppInfo.Current.ShowSettingsUI();
                    await Shell.Current.GoToAsync("//HomePage");
                    return;
                }
            }
            //continue but first check if the user has selected a site
            int siteId = Preferences.Get("siteId", 0);
            // A stored site id of 0 means no site has been chosen yet.
            if (siteId == 0)
            {
                await DisplayAlert("No Site selected", "Please select a site first", "OK");
                await Shell.Current.GoToAsync("//HomePage");
            }
            else
            {
                //ask the user to confirm the site
                string siteName = Preferences.Get("siteName", "");
                bool confirm = await DisplayAlert("", "You are setting up a task for " + siteName+", do you want to continue?", "Yes", "No");
                if (!confirm)
                {
                    
                    // Declining pushes the locations page with an empty argument onto the main
                    // page's stack rather than going back.
                    await Application.Current.MainPage.Navigation.PushAsync(new LocationsPage(""));
                }
            }
            
        });
        activityIndicator.IsVisible = false;
        cameraBarcodeReaderView.CameraEnabled = true;
        setupManuallyLink.IsVisible = true;
        
        //Change background color. SetDynamicReference doesn't currently get called after the page has been created
        string backgroundColor = Preferences.Get("background_color", "#F3F3F3");
        // Colours are reapplied on every appearance so a theme saved elsewhere takes effect on
        // return; FromArgb needs a hex string such as "#F3F3F3", and the defaults match the XAML
        // values except the header colour.
        this.Resources["backgroundColor"] = Microsoft.Maui.Graphics.Color.FromArgb(backgroundColor);
        string headerFontColor = Preferences.Get("header_font_color", "#303030");
        this.Resources["headerFontColor"] = Microsoft.Maui.Graphics.Color.FromArgb(headerFontColor);
        string activityIndicatorColor = Preferences.Get("button_background_color", "#303030");
        this.Resources["buttonColor"] = Microsoft.Maui.Graphics.Color.FromArgb(activityIndicatorColor);
        string buttonTextColor = Preferences.Get("button_font_color", "#FFFFFF");
        this.Resources["buttonTextColor"] = Microsoft.Maui.Graphics.Color.FromArgb(buttonTextColor);

        headerlbl.SetDynamicResource(Label.TextColorProperty, "headerFontColor");

        // for some reason the background color doesn't update if the SetDynamicResource is done after the page is created
        setupQRScannerPage.SetDynamicResource(BackgroundColorProperty, "backgroundColor");



    }
    
    protected override void OnDisappearing()
    {
        // Stops the camera whenever the page is covered, including by the modal setup page.
        cameraBarcodeReaderView.CameraEnabled = false;
        base.OnDisappearing();
    }
    
    private void BarcodesDetected(object sender, OnDetectionFinishedEventArg e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The scanner may finish a pass with no results, so an empty array is ignored and the
            // camera stays on.
            if (e.BarcodeResults.Length == 0)
            {
                // No barcodes detected, exit the method
                return;
            }

            // Since we've already checked that there are barcodes, we can directly use the first one
            string result = e.BarcodeResults[0].DisplayValue;

            // Set UI to indicate processing has started
            setupManuallyLink.IsVisible = false;
            // The camera is turned off before awaiting so further detections don't push a second
            // setup page.
            cameraBarcodeReaderView.CameraEnabled = false;
            activityIndicator.IsVisible = true;

            // Check if the scanned value is empty or invalid
            if (string.IsNullOrEmpty(result))
            {
                await DisplayAlert("Error", "Invalid QR code", "OK");
                activityIndicator.IsVisible = false;
                setupManuallyLink.IsVisible = true;
                cameraBarcodeReaderView.CameraEnabled = true; // Re-enable camera for another scan attempt
                return;
            }

        
            // The scanned text is handed on unparsed; its meaning is left to SetupTaskPage.
            await Navigation.PushModalAsync(new SetupTaskPage(result));
        });
    }

    private async void setupManuallyLink_Clicked(object sender, TappedEventArgs e)
    {
        // An empty string opens task setup without a scanned code.
        await Navigation.PushModalAsync(new SetupTaskPage(""));
       
    }

    
    
}
