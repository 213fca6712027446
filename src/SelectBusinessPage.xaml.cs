/*
 * Lets the user pick a business from StaticData.businesses, preselecting the one saved in
 * Preferences, and stores the choice before pushing LoginPage.
 */
using System;
using System.Linq;
using EvveLin.Models;
using Microsoft.Maui.Storage;

namespace EvveLin;

public partial class SelectBusinessPage : ContentPage
{
	public SelectBusinessPage()
	{
		InitializeComponent();
        businesses.ItemsSource = StaticData.businesses;
        if (Preferences.ContainsKey("businessId"))
        {
            int businessId = Preferences.Get("businessId", 0);
            // FirstOrDefault yields null when the saved id is not in the list, so Login_Clicked
            // will ask for a selection.
            StaticData.selectedBusiness = StaticData.businesses.FirstOrDefault(b => b.Id == businessId);
            businesses.SelectedItem = StaticData.selectedBusiness;
        }
        emailLabel.Text = Preferences.Get("email", "");
        // With no stored email, the whole main page is replaced by the email entry page.
        if (emailLabel.Text == "")
        {
            Application.Current.MainPage = new NavigationPage(new AddEmailPage());
        }
    }

    async void Login_Clicked(System.Object sender, System.EventArgs e)
    {
        if (StaticData.selectedBusiness == null)
        {
            await DisplayAlert("Error", "Please select a business", "OK");
            return;
        }
        Preferences.Set("businessId",StaticData.selectedBusiness.Id);
        await Navigation.PushAsync(new LoginPage());
    }

    void Businesses_SelectionChanged(System.Object sender, System.EventArgs e)
    {
        Picker picker = (Picker)sender;
        int selectedIndex = picker.SelectedIndex;

        // An index of -1 means no item is selected; the previous choice is kept.
        if (selectedIndex != -1)
        {
            StaticData.selectedBusiness = (Business)picker.ItemsSource[selectedIndex];
        }
    }

    void backbtn_Clicked(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new AddEmailPage());
        });
    }
}
