using EvveLin.Services;

namespace EvveLin;

public partial class AddEmailPage : ContentPage
{
	public AddEmailPage()
	{
		InitializeComponent();
		//if the email already exists, we want to show it in the entry
		if (Preferences.ContainsKey("email"))
        {
			emailEntry.Text = Preferences.Get("email", "");
		}

        if (!Preferences.ContainsKey("appId"))
        {
            //generate a new app id
            Preferences.Set("appId", Guid.NewGuid().ToString());
        }
    }

	private async void Login_Clicked(object sender, EventArgs e)
	{
		try
		{
			// The button stays disabled during the lookup so a second tap cannot start a parallel
			// request; every path re-enables it once the lookup ends.
			loginButton.IsEnabled = false;
            loginButton.Text = "Logging in...";

            // Spaces are stripped before the empty check, so an entry of only blanks counts as
            // empty. Text is assumed non-null here; a null throws and lands in the catch below.
            if (string.IsNullOrEmpty(emailEntry.Text.Replace(" ", "")))
			{
				loginButton.IsEnabled = true;
				loginButton.BackgroundColor = Color.FromArgb("#303030");
				loginButton.Text = "Login";
				await DisplayAlert("Error", "Please enter your email", "OK");
			}
			else
			{
				var result = await Communications.getBusinesses(emailEntry.Text.Replace(" ", ""));
				if (result)
				{
					// The email is saved only after the lookup succeeds, so a failed address never
					// replaces the one shown on the next launch.
					Preferences.Set("email", emailEntry.Text.Replace(" ", ""));

					await Navigation.PushAsync(new SelectBusinessPage());
                    loginButton.IsEnabled = true;
                    loginButton.BackgroundColor = Color.FromArgb("#303030");
                    loginButton.Text = "Login";
				}
				else
				{
                    loginButton.IsEnabled = true;
                    loginButton.BackgroundColor = Color.FromArgb("#303030");
                    loginButton.Text = "Login";
                    await DisplayAlert("Error", "No businesses found for this email", "OK");
				}
			}
		}
		catch (Exception ex)
		{
			loginButton.IsEnabled = true;
			loginButton.BackgroundColor = Color.FromArgb("#303030");
			loginButton.Text = "Login";
			await DisplayAlert("Error", ex.Message, "OK");
		}
    }
}
