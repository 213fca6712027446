/*
 * Account screen that applies saved theme colors, shows the chosen site, and handles sign-out and
 * password change. Each time the page appears, it copies five color preferences into page
 * resources. Then, on the main thread, it either sends the user to the email page when no token is
 * stored, or refreshes sites and lays out the site row. Logout and sign-out both confirm first,
 * wipe preferences and the stored password while keeping appId, and restart at the email page.
 */
namespace EvveLin.Views;

public partial class AccountPage : ContentPage
{
	public AccountPage()
	{
		InitializeComponent();
		Shell.SetNavBarIsVisible(this, false);

	}
    protected override void OnAppearing()
    {
        // Each stored hex string is parsed with Color.FromArgb into a page resource, so a changed
        // theme shows the next time the page appears.
        string backgroundColor = Preferences.Get("background_color", "#F3F3F3");
        Resources["backgroundColor"] = Color.FromArgb(backgroundColor);

        string headerFontColor = Preferences.Get("header_font_color", "#303030");
        Resources["headerFontColor"] = Color.FromArgb(headerFontColor);

        string buttonBackgroundColor = Preferences.Get("button_background_color", "#303030");
        Resources["buttonColor"] = Color.FromArgb(buttonBackgroundColor);

        string buttonFontColor = Preferences.Get("button_font_color", "#FFFFFF");
        Resources["buttonTextColor"] = Color.FromArgb(buttonFontColor);

        string bodyFontColor = Preferences.Get("body_font_color", "#000000");
        Resources["bodyFontColor"] = Color.FromArgb(bodyFontColor);

        // The token check and site refresh are posted to the main thread, so OnAppearing returns
        // before getSites finishes.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            string token = Preferences.Get("token", "");
            // An empty token means nobody is signed in; the app root is replaced and nothing below
            // runs.
            if(token == "")
            {
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                return;
            }
            await Services.Communications.getSites(token);
            
            // A siteId of 0 means no site is chosen: the name label is hidden and the change-site
            // control spans both columns from column 0; otherwise it sits in column 1 beside the
            // name.
            if (Preferences.Get("siteId", 0) == 0)
            {
                changeSiteText.Text = "Select Site";
                siteName.IsVisible = false;
                Grid.SetColumn(changeSite, 0);
                Grid.SetColumnSpan(changeSite, 2);
            }
            else
            {
                siteName.Text = Preferences.Get("siteName", "");
                siteName.IsVisible = true;
                Grid.SetColumn(changeSite, 1);
                Grid.SetColumnSpan(changeSite, 1);
            }
    });

        base.OnAppearing();
    }
    private async void logoutbtn_Clicked(object sender, TappedEventArgs e)
    {

        var result = await Application.Current.MainPage.DisplayAlert("Logout", "Are you sure you want to logout?", "Yes", "No");
         if(result == true)
        {
            // appId is read before Preferences.Clear and written back after it, so appId is kept
            // across logout.
            string appId = Preferences.Get("appId", "");
            Preferences.Clear();
            SecureStorage.Default.Remove("password");
            Preferences.Set("appId", appId); // Retain appId
            Application.Current.MainPage = new NavigationPage(new AddEmailPage());

        }

    }
    private async void signoutButton_Clicked(object sender, EventArgs e)
    {

        var result = await Application.Current.MainPage.DisplayAlert("Sign out", "Are you sure you want to sign out?", "Yes", "No");
        if (result == true)
        {
            string appId = Preferences.Get("appId", "");
            Preferences.Clear();
            SecureStorage.Default.Remove("password");
            Preferences.Set("appId", appId); // Retain appId
            Application.Current.MainPage = new NavigationPage(new AddEmailPage());

        }
        else
        {
            // Answering No navigates to the HomePage route instead of staying on this page.
            await Shell.Current.GoToAsync("///HomePage");
        }
    }
    private async void savepassword_Clicked(object sender, TappedEventArgs e)
    {
        // Spaces are removed from all three entries, so an entry of only spaces counts as empty in
        // the checks below.
        string newPassword = newpasswordEntry.Text.Replace(" ","");
        string oldPassword = oldpasswordEntry.Text.Replace(" ", "");
        string confirmPassword = repeatpasswordEntry.Text.Replace(" ", "");
        if (oldPassword.Equals(""))
        {
            await DisplayAlert("Empty password", "The old password is empty, please type the old password", "OK");
            return;
        }
        else if (newPassword.Equals(""))
        {
            await DisplayAlert("Empty password", "The new password is empty, please type the new password", "OK");
            return;
        }
        else if (confirmPassword.Equals(""))
        {
            await DisplayAlert("Empty password", "The reenter new password is empty, please reenter the new password", "OK");
            return;
        }
        else if (newPassword != confirmPassword)
        {
            await DisplayAlert("Error", "The new password and confirmation password do not match.", "OK");
            return;
        }
        string token = Preferences.Get("token", "");
        // Key is success and Value is the server message; the message is shown either way, but the
        // fields are cleared and the app goes home only on success.
        KeyValuePair<bool, string> result = await Services.Communications.RenewPassword(token, oldPassword, newPassword, confirmPassword);
        await DisplayAlert(result.Key?"Success":"Error", result.Value, "OK");
        if (result.Key)
        {
            oldpasswordEntry.Text = "";
            newpasswordEntry.Text = "";
            repeatpasswordEntry.Text = "";
            await Shell.Current.GoToAsync("///HomePage");

        }

    }
    void goHome_clicked(System.Object sender, System.EventArgs e)
    {
        
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Shell.Current.GoToAsync("//HomePage");
        });
      
    }

    private async void changeSite_Clicked(object sender, EventArgs e)
    {
        // LocationsPage gets an empty string and is pushed onto the main page's navigation stack.
        await Application.Current.MainPage.Navigation.PushAsync(new LocationsPage(""));

    }
}
