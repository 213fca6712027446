/*
 * Drives the button list for the current site. LoadItemsCommand copies ButtonDataStore into Items,
 * and tapping or selecting a button asks Communications.openGate to act on it using the token
 * stored in Preferences. A rejected call replaces the whole main page with a sign-in or add-email
 * page. A completed call shows the server's success or error text on the main thread.
 * GetGeoLocation reads the device position after checking permission and returns (0, 0) whenever
 * it cannot get a usable fix.
 */
using EvveLin.Models;
using EvveLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using Button = EvveLin.Models.Button;

namespace EvveLin.ViewModels
{
    public class ButtonsViewModel : BaseViewModel
    {

        private Button _selectedItem;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Replaced with a new source on each GetGeoLocation call.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        public ObservableCollection<Button> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddItemCommand { get; }
        public Command<Button> ItemTapped { get; }

        public ButtonsViewModel()
        {
            _messageService = DependencyService.Get<IMessageService>();
            Title = "Access";
            Items = new ObservableCollection<Button>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Button>(OnItemSelected);

            AddItemCommand = new Command(OnAddItem);
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                // Clearing first keeps a reload from appending duplicates of the buttons already
                // shown.
                Items.Clear();
                var items = await ButtonDataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Any exception is swallowed, so Items keeps whatever was added before it; finally
                // still resets IsBusy.
                ;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Clearing the selection lets the same button be chosen again later; the null passes
            // through OnItemSelected, which returns at once.
            SelectedItem = null;
        }

        public Button SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Runs even when SetProperty found no change, so the gate call starts on every
                // assignment of a non-null button.
                OnItemSelected(value);
            }
        }

        async void OnAddItem(object obj)
        {

        }

        async void OnItemSelected(Button item)
        {
            if (item == null)
                return;
            // Sends the stored token (empty if none was saved) and the button's id, with both
            // trailing arguments set to 0.
            KeyValuePair<bool, dynamic> res = await Communications.openGate(Preferences.Get("token", ""), item.buttonId, 0, 0);
            if (res.Key == false)
            {
                // Only when both email and businessId are saved and non-empty or non-zero does the
                // user go to LoginPage; otherwise they start over at AddEmailPage.
                if (Preferences.ContainsKey("email") && Preferences.ContainsKey("businessId") && Preferences.Get("email", "") != "" && Preferences.Get("businessId", 0) != 0)
                {
                    App.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new AddEmailPage());
                }
            }
            else
            {
                if (Convert.ToBoolean(res.Value["success"]))
                {
                    // The success message is awaited before navigating to HomePage, so the two
                    // happen in that order on the UI thread.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await _messageService.ShowSuccessAsync("Gate opened successfully");
                        await Shell.Current.GoToAsync("//HomePage");
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // Only the text before the first period is shown, so "Gate offline. Retry
                        // later" displays as "Gate offline".
                        await _messageService.ShowErrorAsync(res.Value["error_message"].ToString().Split('.')[0]);
                    });

                }
            }
        }

        async Task<(double, double)> GetGeoLocation()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // Checks permission without requesting it; without a grant it returns (0, 0) and shows
            // no message.
            if (status != PermissionStatus.Granted)
            {
                return (0, 0);
            }
            // Medium accuracy with a ten-second timeout, cancellable through the token source
            // created next.
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            _cancelTokenSource = new CancellationTokenSource();
            if (request is null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowErrorAsync("Could not get the geolocation parameters, please check the permission is enabled");
                });
                return (0, 0);
            }

            var location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);
            // Readings from a mock provider are rejected like a missing one, so a faked position
            // also yields (0, 0).
            if (location == null || location.IsFromMockProvider)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await _messageService.ShowErrorAsync("Could not get the geolocation parameters, please check the phone is using the correct geolocation");
                });
                return (0, 0);
            }
            return (location.Latitude, location.Longitude);
        }

    }
}
