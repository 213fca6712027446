using System.Collections.Generic;
using System.Linq;
using EvveLin.Services;
using EvveLin.ViewModels;
using EvveLin.Models;

using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Behaviors;
using System.Dynamic;
using Microsoft.Maui.Devices;

namespace EvveLin.Views
{
    public partial class ButtonsPage : ContentPage
    {

        ButtonsViewModel _viewModel;

        public ButtonsPage()
        {
            InitializeComponent();
            Shell.SetNavBarIsVisible(this, false);  //Hide the header bar

            BindingContext = _viewModel = new ButtonsViewModel();
        }

        protected override void OnAppearing()
        {

            // Colours are written into page resources, which DynamicResource bindings pick up.
            // Stored values must be hex strings that Color.FromArgb accepts.
            MainThread.BeginInvokeOnMainThread(async () => {
                
                // Get button color from preferences
                string buttonColorStr = Preferences.Get("button_background_color", "#303030");
                // Set button color in resources
                Resources["buttonColor"] = Color.FromArgb(buttonColorStr);

                string buttonFontColorStr = Preferences.Get("button_font_color", "#FFFFFF");
                Resources["buttonTextColor"] = Color.FromArgb(buttonFontColorStr);

                string backgroundColorStr = Preferences.Get("background_color", "#F3F3F3");
                Resources["backgroundColor"] = Color.FromArgb(backgroundColorStr);


                string headerFontColorStr = Preferences.Get("header_font_color", "#303030");
                Resources["headerFontColor"] = Color.FromArgb(headerFontColorStr);

                // Set status bar color
                statusBar.StatusBarColor = Color.FromArgb(backgroundColorStr);

                string bodyFontColorStr = Preferences.Get("body_font_color", "#000000");
                Resources["bodyFontColor"] = Color.FromArgb(bodyFontColorStr);

                int siteId = Preferences.Get("siteId", 0);

                if (siteId == 0)
                {
                    // The user doesn't have sites, redirect to LocationsPage
                    await Shell.Current.GoToAsync("//LocationsPage");
                }

            });

            // These are read again outside the first callback, which this callback may run before;
            // with siteId 0 that callback redirects to the locations page and no buttons are
            // requested.
            string token = Preferences.Get("token", "");
            int siteId = Preferences.Get("siteId", 0);

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (siteId == 0)
                    return;

                await Communications.getButtons(token, siteId);
                // .Result blocks until the store returns, which is done here on the main thread.
                List<Models.Button> buttons = ButtonDataStore.GetItemsAsync().Result.ToList();

                // An empty list sends the user home instead of showing an empty page.
                if (buttons.Count == 0)
                {
                    await DisplayAlert("No open gate buttons", "No open gate buttons found for this site", "OK");

                    // If no buttons are available, redirect to the Home page
                    await Shell.Current.GoToAsync("//HomePage");
                }
                else
                {
                    // Refresh the buttons list
                    ItemsListView.ItemsSource = buttons;
                }

            });

            base.OnAppearing();

            _viewModel.OnAppearing();
        }

        private async void goHome_clicked(System.Object sender, System.EventArgs e)
        {
            await Shell.Current.GoToAsync("//HomePage");
        }

        private async void selectButton_Clicked(System.Object sender, SelectionChangedEventArgs e)
        {


            // Only the first item is read because the list uses single selection. Clearing the
            // selection also raises this event with an empty CurrentSelection, which opens nothing.
            Models.Button b = e.CurrentSelection.Cast<Models.Button>().FirstOrDefault();
            if (b == null)
                return;


            KeyValuePair<bool, dynamic> authStatus = await Communications.openGate(Preferences.Get("token", ""), b.buttonId, 0, 0);




            // A false Key means authorization failed. Login is offered only when a non-empty email
            // and a non-zero businessId are both stored; otherwise the user must enter an email
            // first.
            if (!authStatus.Key)
            {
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
                if (Convert.ToBoolean(authStatus.Value["success"]))
                {
                    await DisplayAlert("Success", "Gate opened successfully", "OK");
                }
                else
                {
                    // Only the text before the first period is shown, so "Gate offline. Retry
                    // later" becomes "Gate offline".
                    string errorMessage = authStatus.Value["error_message"].ToString().Split('.')[0];

                    await DisplayAlert("Error", errorMessage, "OK");
                }
            }
        }

    }
}
