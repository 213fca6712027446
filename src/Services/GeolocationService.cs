/*
 * Fetches the device position at medium accuracy into the shared static _location, and shows an
 * alert instead when the lookup throws. GetGeoLocation is async void, so callers cannot await it
 * and must read _location only after it has been filled in. _location is assigned only when
 * GetLocationAsync returns, which may be null, and a call that throws leaves the old value in
 * place.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Extensions.Logging;
using System;

namespace EvveLin.Services
{
    public static partial class GeolocationService
    {

        private static IMessageService _messageService = new MessageService();

        /// <summary>
        /// Location here is the MAUI sensors type that Geolocation returns, and it is null until
        /// the first successful fetch.
        /// </summary>
        public static Location? _location { get; set; }

        public static async void GetGeoLocation()
        {
            try
            {
                _location = await GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
            }
            catch (FeatureNotSupportedException)
            {
                // Alerts are posted to the main thread because DisplayAlert updates the UI, and
                // the code after the await above may be running on another thread.
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowPermissionAsync("The location services are required in order to ensure that you are at the facility");
                });
            }
            catch (FeatureNotEnabledException)
            {
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowPermissionAsync("The location services are required in order to ensure that you are at the facility");
                });
            }
            catch (PermissionException)
            {
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowPermissionAsync("The location services are required in order to ensure that you are at the facility");
                });
            }
            catch (Exception)
            {

                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowPermissionAsync("Please check your phone signal");
                });
            }
        }

        static Task<Location?> GetLocationAsync(GeolocationRequest request)
        {
            return Geolocation.Default.GetLocationAsync(request);
        }
    }
}
