/*
 * Shows each alert as a one-button dialog on the current main page, with the title chosen by the
 * method: a fixed app title, Error, Success or Permission.
 */
namespace EvveLin.Services
{
    public class MessageService : IMessageService
    {
        public async Task ShowAsync(string message)
        {
            // The task completes when the user taps Ok. Application.Current.MainPage must already
            // be set, and callers off the UI thread marshal first, as GeolocationService does.
            await Application.Current.MainPage.DisplayAlert("Dalvetec", message, "Ok");
        }


        public async Task ShowErrorAsync(string errorMessage)
        {
            await Application.Current.MainPage.DisplayAlert("Error", errorMessage, "Ok");
        }


        public async Task ShowSuccessAsync(string successMessage)
        {
            await Application.Current.MainPage.DisplayAlert("Success", successMessage, "Ok");
        }

        public async Task ShowPermissionAsync(string permissionMessage)
        {
            await Application.Current.MainPage.DisplayAlert("Permission", permissionMessage, "Ok");
        }
    }
}
