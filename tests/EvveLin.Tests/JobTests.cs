// One test a job of the app (../shared/NOTES.md), driven through the phone's commands.
using System.Globalization;
using EvveLin.Models;
using EvveLin.Views;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace EvveLin.Tests;

/// <summary>
/// Each test starts from the fresh phone and backend that AppTest gives it. It drives the app only
/// through the phone's commands and checks the lines the phone prints, the page on screen and what
/// is saved in Preferences and SecureStorage.
/// </summary>
public class JobTests : AppTest
{
    [Fact]
    public void Start_OpensOnEmailEntry()
    {
        Assert.IsType<AddEmailPage>(Screen);
        // The app id is saved before anything is typed, so start-up alone must create it; the
        // logout test later checks that it outlives a logout.
        Assert.NotEqual("", Preferences.Get("appId", ""));
    }

    [Fact]
    public void EmailEntry_FindsTheBusinessesOfAnEmail()
    {
        // Tapping with an empty entry gets the empty-email error rather than a lookup; the unknown
        // address then gets the not-found error.
        Do("tap loginButton", "[Error] Please enter your email");
        Do("type emailEntry nobody@example.com");
        Do("tap loginButton", "[Error] No businesses found for this email");
        Do($"type emailEntry {Alex}");
        Do("tap loginButton", "== SelectBusinessPage");
        // Alex belongs to two businesses, listed in this order. Later tests pick them by index: 0
        // for Northfield Estates and 1 for Harbour Works.
        Assert.Equal(["Northfield Estates", "Harbour Works"], Find<Picker>("businesses").Items);
        // The phone's back button returns to the email page, which can look up again.
        int from = Phone.Output.Length;
        // The pop runs on the main loop, as a back press would. from is taken first so that the
        // "== AddEmailPage" printed at start-up can't satisfy the wait.
        Phone.Loop.Invoke(() => Screen.Navigation.PopAsync());
        Phone.WaitFor("== AddEmailPage", from);
        Do("tap loginButton", "== SelectBusinessPage");
    }

    [Fact]
    public void BusinessChoice_LeadsToSignIn()
    {
        Do($"type emailEntry {Alex}");
        Do("tap loginButton", "== SelectBusinessPage");
        Do("tap loginButton", "[Error] Please select a business");
        // The back link keeps the typed email, so tapping on the email page goes straight to the
        // business list again.
        Do("tap backlink", "== AddEmailPage");
        Do("tap loginButton", "== SelectBusinessPage");
        Do("pick businesses 1");
        Do("tap loginButton", "== LoginPage");
        Assert.Equal("Harbour Works", Find<Label>("businessLabel").Text);
        // Picker index 1 is saved as business id 2, so the saved value is the backend's id and not
        // the picker's position.
        Assert.Equal(2, Preferences.Get("businessId", 0));
    }

    [Fact]
    public void SignIn_NeedsTheRightPassword()
    {
        ToSignIn(Alex, 0);
        Do("tap eyeButton");
        // Each tap of the eye button flips whether the password is masked, so two taps bring the
        // mask back.
        Assert.False(Find<Entry>("passwordEntry").IsPassword);
        Do("tap eyeButton");
        Assert.True(Find<Entry>("passwordEntry").IsPassword);
        Do("type passwordEntry wrong");
        Do("tap loginButton", "[Error] The user name or password is incorrect.");
        // After a refused password the sign-in button spans one column and the forgot-password
        // link is on the page; the link is looked up only so that the test fails if it is missing.
        Assert.Equal(1, Grid.GetColumnSpan(Find<Microsoft.Maui.Controls.Button>("loginButton")));
        Find<Label>("forgotpasslink");
        Do($"type passwordEntry {AlexPassword}");
        Do("tap loginButton", "== LocationsPage");
        // A good password makes the shell the window's page and saves a token; without remember
        // me, no password is kept in SecureStorage.
        Assert.IsType<AppShell>(Phone.Window!.Page);
        Assert.NotEqual("", Preferences.Get("token", ""));
        Assert.Null(SecureStorage.GetAsync("password").Result);
    }

    [Fact]
    public void SignIn_RememberMeSignsInByItselfAfterARestart()
    {
        // Remember me keeps the password in SecureStorage. After the restart the app signs in by
        // itself and reaches HomePage without ever showing the email page.
        SignIn(remember: true);
        Restart();
        Phone.WaitFor("== HomePage");
        Assert.DoesNotContain("== AddEmailPage", Phone.Output);
        Assert.Equal(AlexPassword, SecureStorage.GetAsync("password").Result);
    }

    [Fact]
    public void SignIn_ResetsThePasswordAndGoesBack()
    {
        ToSignIn(Alex, 0);
        // The backend logs the reset for business 1, the id of Northfield Estates, which was
        // picked at index 0.
        Do("tap forgotpasslink", "[Reset password] An email will be sent with a link to reset the password shortly");
        Backend.WaitFor($"Password reset link sent to {Alex} for business 1");
        // From the sign-in page the back link leads to the business list, and changeEmaillink
        // leads to the email page.
        Do("tap backlink", "== SelectBusinessPage");
        Do("tap loginButton", "== LoginPage");
        Do("tap changeEmaillink", "== AddEmailPage");
    }

    [Fact]
    public void Shell_ShowsTheTabsOfTheMembersRightsInTheBrandColours()
    {
        SignIn(Sam, 0, SamPassword);
        // Sam's rights give this row of tabs. The brand colour reaches both the shell's
        // buttonColor resource and the saved preference.
        Assert.Contains("tabs: Home | Scan QR | Account | Open Gate | Change Site | Task", Phone.Describe());
        Assert.Equal(Color.FromArgb("#1B3A5C"), Phone.Loop.Invoke(() => Phone.Window!.Page!.Resources["buttonColor"]));
        Assert.Equal("#1B3A5C", Preferences.Get("button_background_color", ""));
    }

    [Fact]
    public void Home_ShowsTheSiteAndOpensItsGates()
    {
        SignIn();
        // The site's gate buttons, its access colours and its two reminders are read straight from
        // the lists' ItemsSource.
        Assert.Equal(["Main Gate", "Car Park Barrier"], Items("accessCollection").Cast<Models.Button>().Select(b => b.buttonName));
        Assert.Equal(["#274e13", "Red"], Items("accessesCollection").Cast<Accesses>().Select(a => a.Colour));
        Assert.Equal(2, Items("reminderCollection").Count);
        Do("tap fireStatusBtn", "[Fire Status] Fire panel fault on floor 2");
        Do("tap accessStatusBtn", "[Access Status] Access working fine");
        // Picking a gate opens it at once. Picking a reminder goes by its kind: 1 leads to a task
        // page whose URL carries the record id and the token, and 0 leads to the QR scanner.
        Do("pick accessCollection 0", "[Success] Gate opened successfully");
        Do("pick reminderCollection 1", "== TaskPage");
        Assert.StartsWith("https://taskportal.example/new-task.html?i=501&t=", ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
        Do("tap homeButton", "== HomePage");
        Do("pick reminderCollection 0", "== QRScanScreen");
    }

    [Fact]
    public void OpenGate_OpensAGateOrSaysWhyNot()
    {
        SignIn();
        Do("tab Open Gate", "== ButtonsPage");
        Until(() => Items("ItemsListView").Count == 2);
        Do("pick ItemsListView 0", "[Success] Gate opened successfully");
        Do("pick ItemsListView 1", "[Error] Barrier is offline");
        // The server's message is shown only up to its first full stop, so the longer text must
        // never be printed.
        Assert.DoesNotContain("[Error] Barrier is offline. Call the site office.", Phone.Output);
        var gates = Find<CollectionView>("ItemsListView");
        // Setting SelectedItem to null raises the list's selection change again with nothing
        // chosen; no line starting with !! may be printed after it.
        Phone.Loop.Invoke(() => gates.SelectedItem = null);
        Phone.Settle();
        Assert.DoesNotContain(Phone.Output, line => line.StartsWith("!!"));
    }

    [Fact]
    public void OpenGate_WithoutGatesGoesHome()
    {
        ToSignIn(Alex, 0);
        Do($"type passwordEntry {AlexPassword}");
        Do("tap loginButton", "== LocationsPage");
        // With no site chosen yet, the Open Gate tab leaves the member on the site list and shows
        // no alert, even after half a second.
        Do("tab Open Gate", "== LocationsPage");
        Phone.Settle(500);
        Assert.DoesNotContain(Phone.Output, line => line.StartsWith("[No open gate buttons]"));
        Until(() => Items("ItemsListView").Count == 3);
        // Site 2 has no gate buttons, so its Open Gate tab shows the no-gates alert and then
        // returns to HomePage. The wait starts at the alert's line so that an earlier HomePage
        // line can't satisfy it.
        Do("pick ItemsListView 2", "== HomePage");
        Do("tab Open Gate", "[No open gate buttons] No open gate buttons found for this site");
        Phone.WaitFor("== HomePage", Phone.Output.Length - 1);
    }

    [Fact]
    public void ChangeSite_RebuildsTheShellForTheChosenSite()
    {
        SignIn();
        Do("tab Account", "== AccountPage");
        // The Account page fills in the site name after it loads, so Until waits for it.
        Until(() => Find<Label>("siteName").Text == "North Gate House");
        Do("tap changeSite", "== LocationsPage");
        // homeButton on the site list returns to the Account page without changing the site.
        Do("tap homeButton", "== AccountPage");
        Do("tap changeSite", "== LocationsPage");
        Until(() => Items("ItemsListView").Count == 3);
        var shell = Phone.Window!.Page;
        Do("pick ItemsListView 1", "== HomePage");
        // Choosing another site builds a new shell rather than reusing the old one, and saves the
        // site's id and name: index 1 is Mill Yard with id 11. Home then lists only that site's
        // gate.
        Assert.NotSame(shell, Phone.Window!.Page);
        Assert.Equal(11, Preferences.Get("siteId", 0));
        Assert.Equal("Mill Yard", Preferences.Get("siteName", ""));
        Until(() => Items("accessCollection").Cast<Models.Button>().Select(b => b.buttonName).SequenceEqual(["Yard Gate"]));
    }

    [Fact]
    public void ScanQR_HandlesEachKindOfCode()
    {
        SignIn();
        Do("tab Scan QR", "== QRScanScreen");
        // With no position on the phone the scan fails with the signal and permission error.
        Do("scan TILE-10", "[Error] Please check your phone signal and geolocation permission are granted");
        Phone.Geolocation.Position = new Location(51.5, -0.12);
        // The main thread switches to a culture with decimal commas before the scan at 51.5,-0.12,
        // so the scan must also get through under that culture.
        Phone.Loop.Invoke(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
        Do("scan TILE-10", "[Success] Access granted");
        Phone.WaitFor("== HomePage", Phone.Output.Length - 1);
        Do("tab Scan QR", "== QRScanScreen");
        int from = Phone.Output.Length;
        // A refresh code updates the device. The backend logs the key refresh, and no error line
        // may follow from that point.
        Do("scan REFRESH-NF-1", "[Success] Device updated successfully");
        Backend.WaitFor("Device key refreshed for m1");
        Phone.WaitFor("== HomePage", from);
        Assert.DoesNotContain(Phone.Output.Skip(from), line => line.StartsWith("[Error]"));
        Do("pick reminderCollection 0", "== QRScanScreen");
        // A REC code opens the task page for record 500 on its own host.
        Do("scan REC-500", "== TaskPage");
        Assert.StartsWith("https://tasks.example/new-task.html?i=500&t=", ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
    }

    [Fact]
    public void SetupTask_SavesANewTaskToTheSite()
    {
        SignIn();
        Phone.Geolocation.Position = new Location(51.5, -0.12);
        // The Setup tab first asks to confirm the site by name; yes leads on to the manual setup
        // link.
        Do("tab Setup", "You are setting up a task for North Gate House, do you want to continue?");
        Do("yes");
        Do("tap setupManuallyLink", "== SetupTaskPage");
        Until(() => Find<Picker>("templates").Items.Count == 2);
        // Saving before a template is picked stays on SetupTaskPage.
        Do("tap saveButton");
        Assert.IsType<SetupTaskPage>(Screen);
        Do("pick templates 0");
        Until(() => Items("schedules").Count == 2);
        Do("pick schedules 1");
        Do("type taskName Gate check");
        Do("tap saveButton", "[Success] Task added successfuly");
        Phone.WaitFor("== SetupQRScanPage", Phone.Output.Length - 1);
        // The backend's log shows schedule 1 of the chosen template as id 12, along with the task
        // name, the template's name and the phone's position.
        Backend.WaitFor("Task type Gate check added to site 10 from template Weekly inspection, schedules [12], at 51.5,-0.12");
        // The prompt after saving is declined. The new task type then appears second in
        // CreateTask's type list.
        Do("no");
        Do("tab Home", "== HomePage");
        Do("tap createTasksBorder", "== CreateTask");
        Until(() => Find<Picker>("tasktypes").Items.SequenceEqual(["Visitor log", "Gate check"]));
    }

    [Fact]
    public void Account_ChangesThePasswordAndLogsOut()
    {
        SignIn(remember: true);
        Do("tab Account", "== AccountPage");
        // Three fields are typed in turn through the params overload. The repeat first differs
        // from the new password, to get the mismatch error.
        Do("type oldpasswordEntry " + AlexPassword, "type newpasswordEntry New-Key22", "type repeatpasswordEntry New-Key23");
        Do("tap savepasswordLink", "[Error] The new password and confirmation password do not match.");
        Do("type repeatpasswordEntry New-Key22");
        Do("tap savepasswordLink", "[Success] The new password has been set successfully");
        Phone.WaitFor("== HomePage", Phone.Output.Length - 1);
        Do("tab Account", "== AccountPage");
        // After a change the Account page opens with its fields empty.
        Assert.Equal("", Find<Entry>("oldpasswordEntry").Text);
        Do("tap signoutButton", "[Sign out] Are you sure you want to sign out?");
        // Declining sign out keeps the member signed in and goes to HomePage.
        Do("no", "== HomePage");
        Do("tab Account", "== AccountPage");
        Do("tap logoutLink", "[Logout] Are you sure you want to logout?");
        Do("yes", "== AddEmailPage");
        // Logging out removes the email and the remembered password but keeps the app id.
        Assert.False(Preferences.ContainsKey("email"));
        Assert.NotEqual("", Preferences.Get("appId", ""));
        Assert.Null(SecureStorage.GetAsync("password").Result);
        ToSignIn(Alex, 0);
        Do($"type passwordEntry {AlexPassword}");
        // The backend now refuses the old password and accepts the new one.
        Do("tap loginButton", "[Error] The user name or password is incorrect.");
        Do("type passwordEntry New-Key22");
        Do("tap loginButton", "== LocationsPage");
    }

    [Fact]
    public void TaskLists_ShowTheSitesAndTheAssignedTasks()
    {
        SignIn();
        Do("tap openTasksButton", "== TasksListPage");
        // Open tasks lists three tasks. The second opens its record entry URL with the token, and
        // each homeButton goes back one page.
        Until(() => Items("tasksCollection").Count == 3);
        Assert.Equal("Open Tasks", Find<Label>("titleLabel").Text);
        Do("pick tasksCollection 1", "== TaskPage");
        Assert.StartsWith("https://records.example/manage-record-entry.aspx?i=9002&t=", ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
        Do("tap homeButton", "== TasksListPage");
        Do("tap homeButton", "== HomePage");
        Do("tap assignedTasksButton", "== TasksListPage");
        // Assigned tasks shows only the member's two tasks, and picking one goes to the QR
        // scanner.
        Until(() => Items("tasksCollection").Cast<DalvetecTask>().Select(t => t.Record.Name).SequenceEqual(["Fire door check", "Yard sweep"]));
        Assert.Equal("My assigned Tasks", Find<Label>("titleLabel").Text);
        Do("pick tasksCollection 0", "== QRScanScreen");
    }

    [Fact]
    public void TaskLists_SayWhenThereAreNone()
    {
        SignIn(site: 2);
        Do("tap openTasksButton", "== TasksListPage");
        // Site 2 has no open tasks, so the list page's label says so.
        Until(() => Find<Label>("notasksLabel").Text == "No tasks found");
    }

    [Fact]
    public void CreateTask_OpensTheFormOfTheChosenType()
    {
        SignIn();
        Do("tap createTasksBorder", "== CreateTask");
        Until(() => Find<Picker>("tasktypes").Items.Count == 1);
        // Adding before a type is picked stays on CreateTask.
        Do("tap addButton");
        Assert.IsType<CreateTask>(Screen);
        Do("pick tasktypes 0");
        Do("tap addButton", "== TaskPage");
        // The form's URL is built from the type's id 300, the saved token and business id 1.
        Assert.Equal($"https://tasks-api.example/new-task.html?i=300&t={Preferences.Get("token", "")}&b=1", ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
        Do("tap homeButton", "== CreateTask");
        Do("tap homeButton", "== HomePage");
        // The Task tab also opens the task page, and its homeButton returns to HomePage.
        Do("tab Task", "== TaskPage");
        Do("tap homeButton", "== HomePage");
    }

    [Fact]
    public void ResignIn_WithARememberedPasswordCarriesOn()
    {
        SignIn(remember: true);
        var token = Preferences.Get("token", "");
        // The restart makes the saved token unknown to the backend. With the password remembered,
        // the app signs in again by itself, the gate still opens and a new token is saved.
        Backend.Restart();
        Do("tab Open Gate", "== ButtonsPage");
        Do("pick ItemsListView 0", "[Success] Gate opened successfully");
        Assert.NotEqual(token, Preferences.Get("token", ""));
    }

    [Fact]
    public void ResignIn_WithoutARememberedPasswordAsksForIt()
    {
        SignIn();
        Backend.Restart();
        // Without a remembered password the refused token is removed and the sign-in page opens.
        // Once the password is given, the app goes straight to HomePage rather than the site list.
        Do("pick accessCollection 0", "== LoginPage");
        Assert.Equal("", Preferences.Get("token", ""));
        Do("tap backlink", "== SelectBusinessPage");
        Do("tap loginButton", "== LoginPage");
        Do($"type passwordEntry {AlexPassword}");
        Do("tap loginButton", "== HomePage");
    }

    [Fact]
    public void ResignIn_WithARefusedRememberedPasswordStartsAgain()
    {
        SignIn(remember: true);
        // The remembered password is changed to one the backend refuses. Re-sign-in then sends the
        // member back to the email page and forgets the password, yet a full sign-in still works.
        SecureStorage.SetAsync("password", "Changed-1").Wait();
        Backend.Restart();
        Do("pick accessCollection 0", "== AddEmailPage");
        Assert.Null(SecureStorage.GetAsync("password").Result);
        SignIn();
    }
}
