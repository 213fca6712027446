/*
 * Runs a camera QR scanning page that turns a scanned code into a device refresh, a task page or a
 * location-checked access request. The constructor sends the user to login when the stored session
 * token is empty. OnAppearing checks permissions and the selected site, enables the camera and
 * applies stored theme colours, while OnDisappearing disables the camera. BarcodesDetected stops
 * the camera, takes a GPS fix from GetGeoLocation, asks the server what kind of code was scanned,
 * and then handles that kind or falls through to the access request. Error paths that keep the
 * user on this page re-enable the camera.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BarcodeScanning;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using EvveLin.Services;
using EvveLin.Models;

namespace EvveLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanScreen : ContentPage
    {
        /// <summary>
        /// Session token read once in the constructor and sent with every server call in
        /// BarcodesDetected; an empty value means not logged in.
        /// </summary>
        private string? _token { get; set; }
        /// <summary>
        /// Resolved through DependencyService and used to show the success and error messages of
        /// the scan outcomes.
        /// </summary>
        private readonly IMessageService _messageService;
        /// <summary>
        /// Replaced with a new source on each GetGeoLocation call; its token is passed to the
        /// location request.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        public QRScanScreen()
        {
            // dependency injection
            _messageService = DependencyService.Get<IMessageService>();

            InitializeComponent();

            Shell.SetNavBarIsVisible(this, false);

            // The empty default means a missing key and an empty stored value both count as not
            // logged in.
            _token = Preferences.Get("token", "");
            if (string.IsNullOrEmpty(_token))
            {
                // A constructor cannot await, so the message is started without waiting and the
                // app root is replaced with the login page straight away.
                _messageService.ShowAsync("You are not logged in");
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            
            Shell.SetNavBarIsVisible(this, false);
        }

        

        protected override void OnDisappearing()
        {
            // Turning the camera off while the page is hidden stops detections firing behind other
            // pages; OnAppearing turns it back on.
            cameraBarcodeReaderView.CameraEnabled = false;
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // request camera permissions
            base.OnAppearing();

            // The permission checks run in a main-thread async lambda that OnAppearing does not
            // await; each failed check shows an alert and navigates to the home route, and its
            // return ends only the lambda, not OnAppearing.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // get camera permissions
                var cameraPermission = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // The permission is requested only when the status check is not Granted, so a user
                // who already allowed the camera sees no prompt.
                if (cameraPermission != PermissionStatus.Granted)
                {
                    // request permission
                    cameraPermission = await Permissions.RequestAsync<Permissions.Camera>();
                    if (cameraPermission != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Camera Permission Required", "Please enable camera permission to scan the QR code", "OK");
                        // Opens the app's system settings so the camera permission can be granted
                        // by hand before the page is left.
                        AppInfo.Current.ShowSettingsUI();
                        await Shell.Current.GoToAsync("//HomePage");
                        return;
                    }
                }

                // get location permissions
                var locationPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (locationPermission != PermissionStatus.Granted)
                {
                    // request permission
                    locationPermission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    if (locationPermission != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Location Permission Required", "Please enable location permission to access the facilities", "OK");
                        await Shell.Current.GoToAsync("//HomePage");
                        return;
                    }
                }

                // A stored site id of 0, which is also the default when the key is absent, means
                // no site is chosen, so the user is sent home.
                if (Preferences.Get("siteId", 0) == 0)
                {
                    await DisplayAlert("No Site selected", "Please select a site first", "OK");
                    await Shell.Current.GoToAsync("//HomePage");
                }
            });

            // starts scanning camera after everything is settled
            cameraBarcodeReaderView.CameraEnabled = true;
            // Because the lambda above is not awaited, these lines do not wait for its permission
            // checks or redirects.
            cameraBarcodeReaderView.IsVisible = true;

            // Each theme colour comes from Preferences with a hex default and is parsed by
            // Color.FromArgb; the default "#F3F3F3" gives a light grey background.
            string bgColor = Preferences.Get("background_color", "#F3F3F3");
            Resources["backgroundColor"] = Color.FromArgb(bgColor);

            string headerFontColor = Preferences.Get("header_font_color", "#303030");
            Resources["headerFontColor"] = Color.FromArgb(headerFontColor);

            string buttonColor = Preferences.Get("button_background_color", "#303030");
            Resources["buttonColor"] = Color.FromArgb(buttonColor);

            string buttonTextColor = Preferences.Get("button_font_color", "#FFFFFF");
            Resources["buttonTextColor"] = Color.FromArgb(buttonTextColor);

            // Binding by resource key lets the label and page pick up the colours stored in
            // Resources just above, and any later change to those keys.
            headerlbl.SetDynamicResource(Label.TextColorProperty, "headerFontColor");
            scannerPage.SetDynamicResource(BackgroundColorProperty, "backgroundColor");

            // Runs the location permission flow again; CheckAndRequestLocationPermission returns
            // at once if the lambda above already got it granted.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await CheckAndRequestLocationPermission();
            });

            
        }

        /// <summary>
        /// Returns (latitude, longitude), with (0, 0) as the failure result for a missing
        /// permission, no fix or a mocked fix; BarcodesDetected checks for exactly that pair.
        /// </summary>
        private async Task<(double, double)> GetGeoLocation()
        {
            // check location permission and exit if not granted
            var locationPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // Only the status is checked here and no request is made, so a user without the
            // permission gets (0, 0) without a prompt.
            if (locationPermission != PermissionStatus.Granted)
            {
                return (0, 0);
            }

            // get geolocation
            var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
            // A new source per call; the request above asks for Best accuracy with a 10 second
            // timeout.
            _cancelTokenSource = new CancellationTokenSource();
            
            if (request == null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the permission is enabled", "OK");
                });

                return (0, 0);
            }

            var location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);

            // Readings from a mock location provider are refused like a missing fix, so they never
            // reach the access request.
            if (location == null || location.IsFromMockProvider == true)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Location Permission Required", "Could not get the geolocation parameters, please check the phone is using the correct geolocation", "OK");
                });

                return (0, 0);
            }

            return (location.Latitude, location.Longitude);
        }

        /// <summary>
        /// Returns the location permission status, prompting only when it is not already granted,
        /// not a denied iOS permission, and no rationale is due; any exception is reported as
        /// Denied.
        /// </summary>
        private async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            try
            {

                //check if permission is already granted before making any request
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted)
                {
                    return status;
                }

                //condition to decide whether to show the rational or not, it's false for first time
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // On iOS a denied permission is returned as it is, since the system does not
                    // show the prompt again once it is denied.
                    return status;
                }

                // When a rationale should be shown, the current status is returned without
                // prompting.
                if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
                {
                    return status;
                }

                //requesting the permission
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                return status;
            }
            catch (Exception)
            {
                // Exceptions from the permission API become Denied, so callers always receive a
                // status.
                return PermissionStatus.Denied;
            }
        }

        /// <summary>
        /// Handles the scanner's detection event; only the first detected barcode is used, and its
        /// text is sent as the tag to every server call.
        /// </summary>
        private async void BarcodesDetected(System.Object sender, BarcodeScanning.OnDetectionFinishedEventArg e)
        {
            // Empty detection batches return before the camera is touched, so scanning carries on
            // uninterrupted.
            if (e.BarcodeResults.Length == 0)
            {
                return;
            }

            // The camera is switched off before any await, so scanning pauses while this code is
            // handled.
            cameraBarcodeReaderView.CameraEnabled = false;
            string? tag = e.BarcodeResults[0].DisplayValue;

            if(string.IsNullOrEmpty(tag))
            {
                await DisplayAlert("Error", "Invalid QR code", "OK");
                cameraBarcodeReaderView.CameraEnabled = true;
                return;
            }
 
            // The empty check above returns before this, so only non-empty values show the
            // indicator and reach the server calls.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = true;
            });

            // Awaited, so the indicator is hidden below only once the scan has been handled.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (string.IsNullOrEmpty(tag))
                {
                    await _messageService.ShowErrorAsync("Invalid QR code");
                    cameraBarcodeReaderView.CameraEnabled = true;

                    return;
                }

                (double, double) location = await GetGeoLocation();
                // (0, 0) from GetGeoLocation means no usable fix; the camera is re-enabled so the
                // user can scan again after sorting out the signal or permission.
                if(location.Item1 == 0 && location.Item2 == 0)
                {
                    activityIndicator.IsVisible = false;
                    await _messageService.ShowErrorAsync("Please check your phone signal and geolocation permission are granted");
                    cameraBarcodeReaderView.CameraEnabled = true;

                    return;
                }
                
                // Defaults to an empty string when no appId is stored.
                string appId = Preferences.Get("appId", "");
                // A null result skips the type handling below and goes straight to the access
                // request.
                QRType qrtype = await Communications.GetQRType(_token, tag, appId);

                if (qrtype != null)
                {
                    if (qrtype.QrType != null)
                    {
                        // Equals is an exact, case-sensitive match here, so only "Refresher" and
                        // "record" spelled exactly so take these branches.
                        if (qrtype.QrType.Equals("Refresher"))
                        {
                            // Both outcomes of the device refresh end on the home route, with a
                            // success or error message.
                            if (await Communications.RefreshDevice(_token, tag))
                            {
                                await _messageService.ShowSuccessAsync("Device updated successfully");
                                await Shell.Current.GoToAsync("//HomePage");
                            }
                            else
                            {
                                await _messageService.ShowErrorAsync("Device could not be updated");
                                await Shell.Current.GoToAsync("//HomePage");
                            }
                            return;
                        }
                        else if (qrtype.QrType.Equals("record"))
                        {
                            // A record code opens the task page only when its id matches the
                            // record id in StaticData; otherwise the user is asked to scan again
                            // and the camera restarts.
                            if (StaticData.recordId == qrtype.Id)
                            {
                                await Communications.GetMember(_token);
                                int businessId = Preferences.Get("businessId", 0);

                                // The task address carries the record id, session token and
                                // business id as query parameters; for id 42 and business 7 it
                                // ends in ?i=42&t=<token>&b=7.
                                string url = "https://tasks.example/new-task.html?i=" + qrtype.Id + "&t=" + _token + "&b=" + businessId;
                                activityIndicator.IsVisible = false;
                                await Navigation.PushModalAsync(new TaskPage(url));
                            }
                            else
                            {
                                activityIndicator.IsVisible = false;
                                await DisplayAlert("Error", "Please scan the correct QR code", "OK", "Cancel");
                                cameraBarcodeReaderView.CameraEnabled = true;
                            }

                            return;
                        }
                        
                    }

                    // Other types, or a missing type, reach here; an unsuccessful result shows the
                    // server's message and leaves for home without any access request.
                    if (!qrtype.Success)
                    {
                        await _messageService.ShowErrorAsync(qrtype.ErrorMessage);
                        await Shell.Current.GoToAsync("//HomePage");
                        return;
                    }

                }
                // Leave this method in the end so we don't perform facility check if qr code fails
                var accessResponse = await Communications.qrAccessRequest(_token, tag, location.Item1, location.Item2);

                // A false Key ends the scan flow by replacing the app root: users with a stored
                // email and non-zero businessId go to LoginPage, others to AddEmailPage.
                if (!accessResponse.Key)
                {

                    // A check for offline api users
                    if (Preferences.ContainsKey("email")&&
                        Preferences.ContainsKey("businessId") &&
                        Preferences.Get("email", "")!="" &&
                        Preferences.Get("businessId", 0)!=0)
                    {
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                    }

                    return;
                }

                // Convert.ToBoolean accepts the success value as a bool or as a string such as
                // "true".
                if (Convert.ToBoolean(accessResponse.Value["success"]))
                {
                    await _messageService.ShowSuccessAsync("Access granted");
                    await Shell.Current.GoToAsync("//HomePage");
                }
                else
                {
                    // Only the text before the first period is shown; for "Access denied. Outside
                    // hours" the user sees "Access denied".
                    string? error = accessResponse.Value["error_message"].ToString().Split('.')[0];
                    await _messageService.ShowErrorAsync(error);

                    cameraBarcodeReaderView.CameraEnabled = true;
                }
                
            });

            // Hides the indicator for branches that returned without hiding it, such as the
            // refresh and access-request outcomes.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
            });
            
            
        }

    }
}
