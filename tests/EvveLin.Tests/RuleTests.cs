// The rules and branches that the jobs rest on: Home's layouts, the error texts, re-sign-in's
// redirects, the shell's sign-in check and the account page's checks.
using EvveLin.Services;

namespace EvveLin.Tests;

/// <summary>
/// Each test here checks one rule against several inputs, reading the page's views on the main loop
/// or calling the app's Communications methods there.
/// </summary>
public class RuleTests : AppTest
{
    /// <summary>
    /// Describes each named view as name@column+span when visible and as -name when hidden, all
    /// read on the main loop. For example, scanQRBorder@0+3 is a visible view at column 0 spanning
    /// three columns.
    /// </summary>
    string Layout(params string[] names) => Phone.Loop.Invoke(() => string.Join(" ", names.Select(name =>
    {
        var view = Screen.FindByName<View>(name);
        return view.IsVisible ? $"{name}@{Grid.GetColumn(view)}+{Grid.GetColumnSpan(view)}" : $"-{name}";
    })));

    /// <summary>
    /// Visible quick links fill the columns from 0, left to right. When only scan QR is left it
    /// spans all three, and its label fits on one line.
    /// </summary>
    [Theory]
    [InlineData(Alex, AlexPassword, 0, "scanQRBorder@0+1 createTasksBorder@1+1 openGateBorder@2+1", "Scan\nQR")]
    [InlineData(Sam, SamPassword, 0, "scanQRBorder@0+1 -createTasksBorder openGateBorder@1+1", "Scan\nQR")]
    [InlineData(Alex, AlexPassword, 2, "scanQRBorder@0+3 -createTasksBorder -openGateBorder", "Scan QR")]
    public void Home_LaysOutTheQuickLinksOfTheMembersRights(string email, string password, int site, string layout, string scanLabel)
    {
        SignIn(email, 0, password, site);
        Assert.Equal(layout, Layout("scanQRBorder", "createTasksBorder", "openGateBorder"));
        Assert.Equal(scanLabel, Named<Label>("scanQRLabel").Text);
    }

    /// <summary>
    /// Hidden state buttons give up their columns to the next visible one. At site 1 the whole
    /// status border is hidden, so only that border is described.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "accessStatusStack@0+1 fireStatusStack@1+1 -heatingStatusStack alarmStatusStack@2+1")]
    [InlineData(1, 0, "-accessStatusStack -fireStatusStack -heatingStatusStack alarmStatusStack@0+1")]
    [InlineData(0, 1, "-quickStatusBorder")]
    public void Home_LaysOutTheActiveBuildingStates(int business, int site, string layout)
    {
        // Business 1 signs in with HarbourPassword and business 0 with Alex's own password.
        SignIn(Alex, business, business == 0 ? AlexPassword : HarbourPassword, site);
        Assert.Equal(layout, site == 1 ? Layout("quickStatusBorder") : Layout("accessStatusStack", "fireStatusStack", "heatingStatusStack", "alarmStatusStack"));
    }

    [Fact]
    public void Home_ColoursTheStatusButtonsByState()
    {
        SignIn();
        // Each status button's border colour follows its state: red for fire and green for access
        // at this site.
        Assert.Equal(Color.FromArgb("#C62828"), Named<Button>("fireStatusBtn").BorderColor);
        Assert.Equal(Color.FromArgb("#2E7D32"), Named<Button>("accessStatusBtn").BorderColor);
    }

    [Fact]
    public void Errors_ShowTheServersTextUpToItsFirstFullStop()
    {
        // Both a gate error and a scan error are cut at the first full stop, so neither tail may
        // be printed.
        SignIn(Sam, 0, SamPassword);
        Do("pick accessCollection 1", "[Error] Barrier is offline");
        Phone.Geolocation.Position = new Microsoft.Maui.Devices.Sensors.Location(51.5, -0.12);
        Do("tab Scan QR", "== QRScanScreen");
        Do("scan TILE-11", "[Error] Access denied");
        Assert.DoesNotContain(Phone.Output, line => line.Contains("Call the site office") || line.Contains("no access to this site"));
    }

    /// <summary>
    /// ResignIn starts on the main loop, so its awaits resume there; .Result blocks only the test's
    /// thread.
    /// </summary>
    bool ResignIn() => Phone.Loop.Invoke(Communications.ResignIn).Result;

    [Fact]
    public void ResignIn_SendsTheMemberToWhatIsMissing()
    {
        // With email, business and token but no password, re-sign-in fails, opens LoginPage and
        // removes the token.
        Preferences.Set("email", Alex);
        Preferences.Set("businessId", 1);
        Preferences.Set("token", "old");
        Assert.False(ResignIn());
        Phone.WaitFor("== LoginPage");
        Assert.False(Preferences.ContainsKey("token"));

        // With no business id, the remembered password is removed and the business list opens.
        Preferences.Remove("businessId");
        SecureStorage.SetAsync("password", AlexPassword).Wait();
        Assert.False(ResignIn());
        Phone.WaitFor("== SelectBusinessPage");
        Assert.Null(SecureStorage.GetAsync("password").Result);

        // With a refused password, the email is removed and the email page opens.
        Preferences.Set("businessId", 1);
        SecureStorage.SetAsync("password", "wrong").Wait();
        Assert.False(ResignIn());
        Phone.WaitFor("== AddEmailPage");
        Assert.False(Preferences.ContainsKey("email"));

        // With email, business and a good password, re-sign-in succeeds and saves a fresh token.
        Preferences.Set("email", Alex);
        Preferences.Set("businessId", 1);
        SecureStorage.SetAsync("password", AlexPassword).Wait();
        Assert.True(ResignIn());
        Assert.NotEqual("", Preferences.Get("token", ""));

        Preferences.Remove("email");
        // With no email, from skips the email page line printed earlier, and the business id and
        // password are removed too.
        int from = Phone.Output.Length;
        Assert.False(ResignIn());
        Phone.WaitFor("== AddEmailPage", from);
        Assert.False(Preferences.ContainsKey("businessId"));
        Assert.Null(SecureStorage.GetAsync("password").Result);
    }

    [Fact]
    public void ResignIn_IsTriedOnceACall()
    {
        // A server that signs the member in again but refuses every token.
        var port = new Uri(Backend.Url).Port;
        // The backend is stopped so that its port can go to a listener. The listener hands out a
        // token on /token and answers every other call with 401, while signIns counts the
        // sign-ins.
        Backend.Dispose();
        using var server = new System.Net.HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        int signIns = 0;
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var call = await server.GetContextAsync();
                if (call.Request.Url!.AbsolutePath == "/token")
                {
                    signIns++;
                    call.Response.OutputStream.Write("{\"access_token\":\"refused\"}"u8);
                }
                else
                    call.Response.StatusCode = 401;
                call.Response.Close();
            }
        });
        Preferences.Set("email", Alex);
        Preferences.Set("businessId", 1);
        SecureStorage.SetAsync("password", AlexPassword).Wait();
        // getSites with a refused token signs in once, gets 401 again and returns false instead of
        // signing in again. The 20-second wait keeps a repeated retry from hanging the test.
        var sites = Phone.Loop.Invoke(() => Communications.getSites("old"));
        Assert.True(sites.Wait(TimeSpan.FromSeconds(20)));
        Assert.False(sites.Result);
        Assert.Equal(1, signIns);
    }

    [Fact]
    public void Shell_WithoutASignInGoesBackToEmailEntry()
    {
        Preferences.Set("email", Alex);
        Preferences.Set("businessId", 1);
        // A shell set up with an email and a business but no token goes back to the email page
        // inside a NavigationPage. Waiting from 1 skips the first line printed.
        Phone.Loop.Invoke(() => Application.Current!.MainPage = new AppShell());
        Phone.WaitFor("== AddEmailPage", 1);
        Assert.IsType<NavigationPage>(Phone.Window!.Page);
    }

    [Fact]
    public void Account_AsksForEveryPasswordField()
    {
        SignIn();
        Do("tab Account", "== AccountPage");
        // The empty-field checks run in order (old, new, repeat), and each one stops the save
        // until its field is filled.
        Do("tap savepasswordLink", "[Empty password] The old password is empty, please type the old password");
        Do("type oldpasswordEntry " + AlexPassword);
        Do("tap savepasswordLink", "[Empty password] The new password is empty, please type the new password");
        Do("type newpasswordEntry New-Key22");
        Do("tap savepasswordLink", "[Empty password] The reenter new password is empty, please reenter the new password");
        Do("type repeatpasswordEntry New-Key22");
        Do("tap savepasswordLink", "[Success] The new password has been set successfully");
        Do("tab Account", "== AccountPage");
        Do("type oldpasswordEntry New-Key22", "type newpasswordEntry New-Key33", "type repeatpasswordEntry New-Key33");
        // The restart makes the token unknown. Since the password was not remembered, the change
        // fails with the general message.
        Backend.Restart();
        Do("tap savepasswordLink", "[Error] Could not change the password, please try again later.");
    }
}
