/*
 * Signs a user in to one business, either by posting email and password to the token endpoint or,
 * when a password was saved earlier, by reusing the stored token after an optional biometric
 * prompt. The constructor reads the email and the business id (which SelectBusinessPage stores
 * before pushing this page) from Preferences, then decides asynchronously which path to take.
 * Every successful path fetches branding through Communications before making AppShell the main
 * page. The stored-token paths go to AddEmailPage instead when no token is saved. Saved passwords
 * are kept in SecureStorage.
 */
using EvveLin.Models;
using RestSharp;
using System.Net;
using Newtonsoft.Json;
using EvveLin.Services;
using Microsoft.Maui.Storage;
using Plugin.Maui.Biometric;

namespace EvveLin;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Read once from Preferences in the constructor and used in the token request body and the
    /// reset request.
    /// </summary>
    string _email { get; set; }

    /// <summary>
    /// Defaults to 0 when no business has been stored.
    /// </summary>
    int _bussinessId { get; set; }

    public LoginPage()
    {
        InitializeComponent();
        _email = Preferences.Get("email", "");
        _bussinessId = Preferences.Get("businessId", 0);
        // Created only on the first launch that finds no key, so the id stays the same across
        // later launches.
        if (!Preferences.ContainsKey("appId"))
        {
            Preferences.Set("appId", Guid.NewGuid().ToString());
        }
        // The async work is queued rather than run inline, so the constructor does not wait on
        // secure storage or a biometric prompt.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var savedPassword = await GetSavedPasswordAsync();
            // A non-empty saved password means "remember me" was used, so the page shows the
            // password prefilled and tries a login without user input.
            if (savedPassword != "")
            {
                rememberMeCheckBox.IsChecked = true;
                backlink.IsVisible = false;
                passwordEntry.Text = savedPassword;
                loginButton.Text = "Logging in...";

                // iOS prompts for biometrics at once. Elsewhere the prompt waits for a tap on the
                // biometric button when the "biometric" preference is on; otherwise the stored
                // token is used with no prompt.
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    loginButton.IsVisible = false;
                    biometricLoginButton.IsVisible = true;
                    await DoBioMetricLogin();
                }
                else if (Preferences.Get("biometric", false))
                {
                    loginButton.IsVisible = false;
                    biometricLoginButton.IsVisible = true;
                }
                else
                {
                    rememberMeLabel.Text = "Remember my details to login automatically";
                    var token = Preferences.Get("token", "");
                    if (token == "")
                    {
                        Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                    }
                    else
                    {

                        await Communications.getBranding(token);
                        Application.Current.MainPage = new AppShell();
                    }
                }
            }
            else
            {
                // Without a saved password, hardware that reports neither Success nor Failure (for
                // example absent or not enrolled) turns the biometric preference off.
                var status = await BiometricAuthenticationService.Default.GetAuthenticationStatusAsync(AuthenticatorStrength.Strong);

                if (status != BiometricHwStatus.Success && status != BiometricHwStatus.Failure)
                {
                    rememberMeLabel.Text = "Remember my details to login automatically";
                    Preferences.Set("biometric", false);
                }
            }
        });
        emailLabel.Text = _email;
        if (StaticData.selectedBusiness != null)
        {
            businessLabel.Text = StaticData.selectedBusiness.Name;
        }
        else
        {
            businessLabel.IsVisible = false;
        }
    }

    /// <summary>
    /// Moves any password still held in plain Preferences into SecureStorage, clears the
    /// Preferences entry and returns the secure value. Missing values and storage errors both yield
    /// "".
    /// </summary>
    private static async Task<string> GetSavedPasswordAsync()
    {
        try
        {
            var stored = Preferences.Get("password", "");
            if (stored != "")
            {
                await SecureStorage.Default.SetAsync("password", stored);
            }
            Preferences.Remove("password");
            return await SecureStorage.Default.GetAsync("password") ?? "";
        }
        catch (Exception)
        {
            return "";
        }
    }

    async void Login_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            loginButton.IsEnabled = false;
            loginButton.Text = "Logging in...";
            forgotpasslink.IsVisible = false;
            // The button spans both columns while the reset link is hidden, and is moved back once
            // the attempt ends.
            Grid.SetColumn(loginButton, 0);
            Grid.SetColumnSpan(loginButton, 2);
            loginButton.HorizontalOptions = LayoutOptions.Center;
            using var client = new RestClient();
            var request = new RestRequest(Communications.BaseUrl + "/token", Method.Post);
            request.AddHeader("ContentType", "application/x-www-form-urlencoded");
            request.AddHeader("Content-Type", "text/plain");
            var body = @"userName="
           + _email.Replace("@", "%40").Replace("+", "%2B") + @"&password="
           + Uri.EscapeDataString(passwordEntry.Text ?? "") + @"&grant_type=password&client_secret=YOUR_CLIENT_SECRET&business_id="  + _bussinessId;
            request.AddParameter("text/plain", body, ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            Console.WriteLine(response.StatusCode);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var result = JsonConvert.DeserializeObject<dynamic>(response.Content);
                string token = result.access_token;

                StaticData.token = token;

                // Branding is loaded before navigating, so AppShell starts with it in place.
                await Communications.getBranding(token);
                // The checkbox decides whether the next launch finds a saved password and takes
                // the automatic path in the constructor.
                if (rememberMeCheckBox.IsChecked)
                {
                    await SecureStorage.Default.SetAsync("password", passwordEntry.Text ?? "");
                }
                else
                {
                    SecureStorage.Default.Remove("password");
                }

                Preferences.Set("token", token);

                // When no guid key exists, a new value is stored. Otherwise the stored value is
                // loaded into StaticData.guid, and an empty one is replaced with a fresh guid.
                if (!Preferences.ContainsKey("guid"))
                {
                    Preferences.Set("guid", Guid.NewGuid().ToString());
                }
                else
                {

                    StaticData.guid = Preferences.Get("guid", "");
                    if (StaticData.guid == "")
                    {
                        var guid = Guid.NewGuid().ToString();
                        Preferences.Set("guid", guid);
                        StaticData.guid = guid;
                    }
                }

                loginButton.IsEnabled = true;
                loginButton.Text = "Login";
                forgotpasslink.IsVisible = true;
                Grid.SetColumn(loginButton, 1);
                Grid.SetColumnSpan(loginButton, 1);
                loginButton.BackgroundColor = Color.FromArgb("#303030");

                Application.Current.MainPage = new AppShell();

            }
            else
            {
                loginButton.IsEnabled = true;
                loginButton.BackgroundColor = Color.FromArgb("#303030");
                loginButton.Text = "Login";
                forgotpasslink.IsVisible = true;
                Grid.SetColumn(loginButton, 1);
                Grid.SetColumnSpan(loginButton, 1);
                // A body that is not JSON makes this throw, and the catch below shows the
                // exception message instead.
                var result = JsonConvert.DeserializeObject<dynamic>(response.Content);
                string error = result["error_description"];

                await DisplayAlert("Error", error, "OK");
            }
        }
        catch (Exception ex)
        {
            loginButton.IsEnabled = true;
            loginButton.Text = "Login";
            forgotpasslink.IsVisible = true;
            Grid.SetColumn(loginButton, 1);
            Grid.SetColumnSpan(loginButton, 1);
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
    {
        // Lets a tap on the label toggle the checkbox.
        rememberMeCheckBox.IsChecked = !rememberMeCheckBox.IsChecked;
    }

    void backbtn_Clicked(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new SelectBusinessPage());
        });
    }

    /// <summary>
    /// A failed or cancelled prompt swaps the biometric button for the password login button.
    /// </summary>
    async Task DoBioMetricLogin()
    {
        var status = await BiometricAuthenticationService.Default.GetAuthenticationStatusAsync(AuthenticatorStrength.Strong);

        // A Success hardware status is required before prompting. Any other status falls back to
        // password login with an alert.
        if (status == BiometricHwStatus.Success)
        {
            var authenticated = await BiometricAuthenticationService.Default
            .AuthenticateAsync(new AuthenticationRequest
            {
                Title = "Please authenticate",
                NegativeText = "Cancel"
            }, CancellationToken.None);

            if (authenticated.Status == BiometricResponseStatus.Success)
            {
                // Mirrors the constructor's token path: no stored token sends the user to
                // AddEmailPage.
                var token = Preferences.Get("token", "");
                if (token == "")
                {
                    Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                }
                else
                {

                    await Communications.getBranding(token);
                    Application.Current.MainPage = new AppShell();
                }
            }
            else
            {
                biometricLoginButton.IsVisible = false;
                loginButton.IsVisible = true;
                loginButton.Text = "Login";
            }
        }
        else
        {
            biometricLoginButton.IsVisible = false;
            loginButton.IsVisible = true;
            loginButton.Text = "Login";
            await DisplayAlert("Error", "Biometric authentication is not supported on this device, please login with password", "OK");
        }
    }

    async void BiometricLogin_Clicked(System.Object sender, System.EventArgs e)
    {
        biometricLoginButton.IsEnabled = false;
        biometricLoginButton.Text = "Logging in...";
        // Clearing the saved password before prompting means the next launch will not take the
        // automatic path.
        if (!rememberMeCheckBox.IsChecked)
        {
            SecureStorage.Default.Remove("password");
        }
        await DoBioMetricLogin();
    }

    void changeEmaillink_Clicked(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new AddEmailPage());
        });
    }

    async void forgotpasswordbtn_Clicked(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        // The alert is shown once this call completes; no result from it is checked here.
        await Communications.ForgotPassword(_email, _bussinessId);
        await DisplayAlert("Reset password", "An email will be sent with a link to reset the password shortly", "OK");
    }

    void showPasswordButton_Clicked(System.Object sender, System.EventArgs e)
    {
        passwordEntry.IsPassword = !passwordEntry.IsPassword;
        // The open-eye icon is shown while the text is hidden.
        if (passwordEntry.IsPassword)
        {
            eyeButton.Source = "eyeopen.png";
        }
        else
        {
            eyeButton.Source = "eyeclosed.png";
        }
    }
}
