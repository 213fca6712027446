/*
 * Lists the sites the user can pick from and records their choice. Each time the page appears, it
 * fetches sites with the stored token, fills the list from the site store, and sets the page's
 * colour resources from preferences. Picking a site clears the stored buttons, saves the site's id
 * and name, and replaces the main page with a new shell.
 */
using EvveLin.Services;
using EvveLin.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Plugin.Maui.Biometric;
using RestSharp;
using EvveLin.Models;

namespace EvveLin.Views;

public partial class LocationsPage : ContentPage
{
    SitesViewModel _viewModel;
    public LocationsPage() : this("") { }

	public LocationsPage(string args)
	{
        

        InitializeComponent();
        Shell.SetNavBarIsVisible(this, false);


        BindingContext = _viewModel = new SitesViewModel();

        // Only the "init" argument hides the home button; the parameterless constructor passes an
        // empty string, so the button stays visible.
        if (args.Equals("init"))
            homeButton.IsVisible = false;

    }

    protected override void OnAppearing()
    {
        string token = Preferences.Get("token", "");
        
        // The fetch is awaited before the store is read, so the list shows the sites that were
        // just fetched.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Communications.getSites(token);
            var sites = SiteDataStore.GetItemsAsync(false).Result.ToList();
            ItemsListView.ItemsSource = sites;
            

        });
        Shell.SetNavBarIsVisible(this, false);



        // Each colour falls back to its hex default when no preference is saved, and is parsed
        // with Color.FromArgb.
        string button_color = Preferences.Get("button_background_color", "#303030");
        Resources["buttonColor"] = Color.FromArgb(button_color);

        string font_color = Preferences.Get("button_font_color", "#FFFFFF");
        Resources["buttonTextColor"] = Color.FromArgb(font_color);

        string background_color = Preferences.Get("background_color", "#F3F3F3");
        Resources["backgroundColor"] = Color.FromArgb(background_color);

        string header_color = Preferences.Get("header_font_color", "#303030");
        Resources["headerFontColor"] = Color.FromArgb(header_color);

        string body_color = Preferences.Get("body_font_color", "#000000");
        Resources["bodyFontColor"] = Color.FromArgb(body_color);

        base.OnAppearing();

        _viewModel.OnAppearing();
    }

    async void backbtn_Clicked(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync($"//HomePage");
    }

    async void goHome_clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync($"//AccountPage");
    }

    async void selectLocation_Clicked(object sender, SelectionChangedEventArgs e)
    {

        // All stored buttons are deleted before the new site is saved, so none from the previous
        // site stay in the store.
        var buttons = await ButtonDataStore.GetItemsAsync(true);
        foreach(var my_button in buttons.ToList())
            await ButtonDataStore.DeleteItemAsync(my_button.buttonId);

        var site = e.CurrentSelection.Cast<Site>().ToList()[0];

        

        Preferences.Set("siteId", site.siteId);
        Preferences.Set("siteName", site.siteName);
        // Replacing MainPage with a new AppShell starts navigation afresh after the new siteId and
        // siteName are stored.
        Application.Current.MainPage = new AppShell();
    }

}
