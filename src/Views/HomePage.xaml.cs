/*
 * Home screen that shows a member what they may do at the selected site. Each time it appears, it
 * restyles itself from stored colour preferences, loads the member once, and reads that member's
 * permissions for the site. It then shows or hides the gate buttons, recent accesses, reminders,
 * quick-link tiles and building-status panel. The constructor replaces the app's root page with
 * the email entry page when no token is stored. A missing site selection sends the user to the
 * locations list. When the member has task rights, a five-minute timer re-runs the appearing
 * logic. Tap and selection handlers navigate elsewhere, open a gate, or fetch building states
 * again to show a status comment.
 */
using CommunityToolkit.Maui.Behaviors;
using EvveLin.Models;
using EvveLin.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Button = EvveLin.Models.Button;

namespace EvveLin.Views;

public partial class HomePage : ContentPage
{
    /// <summary>
    /// Refresh timer created by StartTimer. It is disposed and replaced each time StartTimer runs,
    /// so at most one is held by the page.
    /// </summary>
    Timer _timer;
    public HomePage()
	{
		InitializeComponent();

        // An empty stored token is taken as no session. The whole navigation root is then swapped
        // for the email entry page, not pushed onto this page's stack.
        string token = Preferences.Get("token", "");

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (token == "")
            {
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
            }
        });
       
        Shell.SetNavBarIsVisible(this, false);
	}

	protected override void OnAppearing()
	{     
        // The work is wrapped for the main thread because it changes controls and because
        // OnAppearing is also called from the timer callback in StartTimer, which runs on a
        // thread-pool thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Colours are stored as hex strings under preference keys, with the second argument
            // used when a key is missing. Writing them into this page's Resources lets elements
            // that reference these keys pick up the new colours.
            string strButtonBackground = Preferences.Get("button_background_color", "#303030");
            this.Resources["buttonColor"] = Color.FromArgb(strButtonBackground);

            string strButtonFont = Preferences.Get("button_font_color", "#FFFFFF");
            this.Resources["buttonTextColor"] = Color.FromArgb(strButtonFont);

            string strBackground = Preferences.Get("background_color", "#F3F3F3");
            this.Resources["backgroundColor"] = Color.FromArgb(strBackground);

            string strHeaderFont = Preferences.Get("header_font_color", "#303030");
            this.Resources["headerFontColor"] = Color.FromArgb(strHeaderFont);

            // The status bar takes the same colour as the page background.
            statusBar.StatusBarColor = Color.FromArgb(strBackground);

            string strBodyFont = Preferences.Get("body_font_color", "#000000");
            this.Resources["bodyFontColor"] = Color.FromArgb(strBodyFont);

            // A siteId of 0 is the default and is treated below as "no site chosen".
            int siteId = Preferences.Get("siteId", 0);
            string token = Preferences.Get("token", "");

            // The member is fetched only while StaticData.member is null. Later appearances,
            // including timer refreshes, reuse the cached member and its SitePermissions.
            if (StaticData.member == null)
            {
                StaticData.member = await Communications.GetMember(token);
            }

            Member member = StaticData.member;

            // The result of this call is not kept here; the buttons shown below are read from
            // ButtonDataStore.
            await Communications.getButtons(StaticData.token, siteId);

            var buttons = new List<Models.Button>();

            // With no site selected, the locations page is pushed and the rest of the setup is
            // skipped. The member fetch and button call above have already run by this point.
            if (siteId == 0)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new LocationsPage(""));

                return;
            }


            // Looks up the permission entry for the current site. A null result means the member
            // has no entry, and the final else branch hides every quick link and list.
            var permissions = member.SitePermissions.FirstOrDefault(x => x.SiteId == siteId);

           

            if (permissions != null)
            {
               
                if (permissions.hasAccess)
                {
                    // The task's Result is read straight away, so this waits for the store before
                    // building the list that also decides whether the gate tile and button list
                    // appear.
                    var result = ButtonDataStore.GetItemsAsync(false);

                    buttons = result.Result.ToList();

                    if (buttons != null)
                    {
                        accessCollection.ItemsSource = buttons;
                    }

                    // A null list is treated as a failed call and replaces the label text with an
                    // error. An empty list keeps the label's own text and hides the list border
                    // instead.
                    var accesses = await Communications.GetRecentAccesses(StaticData.token);

                    if (accesses != null)
                    {
                        if(accesses.Count == 0)
                        {
                            noAccessesLabel.IsVisible = true;
                            recentAccessBorder.IsVisible = false;
                        }
                        else
                        {
                            // Each access gets a display colour: the fixed hex value only when
                            // AccessAsYesNo is exactly "Yes", and "Red" for any other value.
                            foreach (var access in accesses)
                            {
                                if (access.AccessAsYesNo == "Yes")
                                {
                                    access.Colour = "#274e13";
                                }
                                else
                                {
                                    access.Colour = "Red";
                                }
                            }
                        }
                    }
                    else
                    {
                        noAccessesLabel.Text = "Could not get recent accesses, try again later";
                        noAccessesLabel.IsVisible = true;
                        recentAccessBorder.IsVisible = false;
                    }

                    // Assigned in every outcome, including null, and the spinner is hidden
                    // whatever the result.
                    accessesCollection.ItemsSource = accesses;
                    acessActivityIndicator.IsVisible = false;
                }

               

                // Reminders load only for task rights, and the refresh timer starts only here.
                // Members with access rights alone get no periodic refresh.
                if (permissions.hasTasks || permissions.hasManageTasks)
                {
                    var reminders = await Communications.GetReminders(StaticData.token, siteId);

                    if(reminders != null)
                    {
                        if (reminders.Count == 0)
                        {
                            noRemindersLabel.IsVisible = true;
                            reminderCollection.IsVisible = false;
                        }
                        else
                        {
                            noRemindersLabel.IsVisible = false;
                            reminderCollection.ItemsSource = reminders;
                        }
                    }
                    else
                    {
                        noRemindersLabel.Text = "Could not get reminders, try again later";
                        noRemindersLabel.IsVisible = true;
                    }
                   
                    activityIndicator.IsVisible = false;

                    // Each appearance that reaches this line restarts the five-minute countdown.
                    StartTimer();
                }


                // Three tiles share one row. The two blocks below assign columns and spans from
                // the visibility just set, and spans are always set explicitly because values from
                // an earlier appearance stay on the same elements.
                scanQRBorder.IsVisible = (permissions.hasAccess || permissions.hasTasks || permissions.hasManageTasks);
                createTasksBorder.IsVisible = (permissions.hasManageTasks || permissions.isSiteTasksForEveryone);
                openGateBorder.IsVisible = permissions.hasAccess && buttons != null && buttons.Count > 0;

                // First pass, keyed on the scan tile. When scan is hidden, create and open move
                // left and a lone remaining tile is widened to span 3. When scan is shown, create
                // goes to column 1, open to column 2, and both spans reset to 1.
                if (!scanQRBorder.IsVisible)
                {
                    Grid.SetColumn(createTasksBorder, 0);
                    Grid.SetColumn(openGateBorder, 1);
                    if (!createTasksBorder.IsVisible)
                    {
                        Grid.SetColumnSpan(openGateBorder, 3);
                    }
                    if(!openGateBorder.IsVisible)
                    {
                        Grid.SetColumnSpan(createTasksBorder, 3);
                    }
                }
                else
                {
                    Grid.SetColumn(createTasksBorder, 1);
                    Grid.SetColumn(openGateBorder, 2);
                    Grid.SetColumnSpan(openGateBorder, 1);
                    Grid.SetColumnSpan(createTasksBorder, 1);
                }

               
                // Second pass, keyed on the create tile. It runs after the first, so its column
                // for openGateBorder is the one that stays. Example: only scan visible gives
                // create at 1 and open at 2 in the first pass; here open moves to 1, scan spans 3,
                // and the label becomes one line.
                if (!createTasksBorder.IsVisible)
                {
                    Grid.SetColumn(openGateBorder, 1);
                    
                    if (!openGateBorder.IsVisible)
                    {
                        Grid.SetColumnSpan(scanQRBorder, 3);
                        scanQRLabel.Text = "Scan QR";
                    }
                }
                else
                {
                    Grid.SetColumn(openGateBorder, 2);
                    Grid.SetColumnSpan(scanQRBorder, 1);
                    // The label breaks onto two lines when the scan tile shares the row and has
                    // one column.
                    scanQRLabel.Text = "Scan\nQR";
                }
               
                quickLinksLabel.IsVisible = (permissions.hasAccess || permissions.hasTasks || permissions.hasManageTasks);
                quickLinksBorder.IsVisible = (permissions.hasAccess || permissions.hasTasks || permissions.hasManageTasks);
                        
                openTasksBorder.IsVisible = (permissions.hasTasks || permissions.hasManageTasks);
                openTasksLabel.IsVisible = (permissions.hasTasks || permissions.hasManageTasks);
               
                // The reminders list needs hasTasks alone, while the open-tasks link above also
                // accepts hasManageTasks.
                remindersStack.IsVisible = permissions.hasTasks;
                accessesStack.IsVisible = permissions.hasAccess;
               
                buttonsStack.IsVisible = (permissions.hasAccess && buttons != null && buttons.Count > 0);

                // The spinner stays up while building states load and is hidden after every
                // outcome.
                quickStatusIndicator.IsVisible = true;

                // This call uses the token from Preferences, while the access and reminder calls
                // above use StaticData.token.
                var buildingStates = await Communications.GetBuildingStates(token, siteId);

                // When the status call fails or returns no states, the whole status panel is
                // hidden, with its heading.
                if (buildingStates == null || buildingStates.States.Count == 0)
                {
                    quickStatusBorder.IsVisible = false;
                    quickStatusLabel.IsVisible = false;
                }
                else
                {
                    // Each of the four state types is matched by its exact Type string, and only
                    // the first match is used. A missing type hides its stack. A present one is
                    // shown only when Active, and an active one also reveals statusGrid and
                    // colours its button border from State.
                    var access = buildingStates.States.FirstOrDefault(i => i.Type == "Access");

                    if (access == null)
                    {
                        accessStatusStack.IsVisible = false;
                    }
                    else
                    {
                        if(access.Active)
                        {
                            statusGrid.IsVisible = true;
                            // State is parsed as a colour string, for example a name or hex value.
                            accessStatusBtn.BorderColor = Color.Parse(access.State);
                        }
                        
                        accessStatusStack.IsVisible = access.Active;
                    }

                    var fire = buildingStates.States.FirstOrDefault(i => i.Type == "Fire");

                    if (fire == null)
                    {
                        fireStatusStack.IsVisible = false;
                    }
                    else
                    {
                        fireStatusStack.IsVisible = fire.Active;

                        if (fire.Active)
                        {
                            statusGrid.IsVisible = true;
                            fireStatusBtn.BorderColor = Color.Parse(fire.State);
                        }
                    }

                    var heating = buildingStates.States.FirstOrDefault(i => i.Type == "Heating");

                    if (heating == null)
                    {
                        heatingStatusStack.IsVisible = false;
                    }
                    else
                    {
                        heatingStatusStack.IsVisible = heating.Active;

                        if (heating.Active)
                        {
                            statusGrid.IsVisible = true;
                            heatingStatusBtn.BorderColor = Color.Parse(heating.State);
                        }
                    }

                    var alarm = buildingStates.States.FirstOrDefault(i => i.Type == "Security");

                    if (alarm == null)
                    {
                        alarmStatusStack.IsVisible = false;
                    }
                    else
                    {
                        alarmStatusStack.IsVisible = alarm.Active;

                        if (alarm.Active)
                        {
                            statusGrid.IsVisible = true;
                            alarmStatusBtn.BorderColor = Color.Parse(alarm.State);
                        }
                    }

                    // States can exist and still all be inactive. In that case the panel and its
                    // heading are hidden just as when none are returned.
                    if (!accessStatusStack.IsVisible && !fireStatusStack.IsVisible && !heatingStatusStack.IsVisible && !alarmStatusStack.IsVisible)
                    {
                        quickStatusBorder.IsVisible = false;
                        quickStatusLabel.IsVisible = false;
                    }

                    // Moves later stacks into the columns of hidden earlier ones, in the order
                    // access, fire, heating, security. Example: access, fire and heating all
                    // hidden puts security in column 0. With access shown and fire and heating
                    // hidden, access is at 0 and security at 1.
                    if(!accessStatusStack.IsVisible)
                    {
                        Grid.SetColumn(fireStatusStack, 0);
                        Grid.SetColumn(heatingStatusStack, 1);
                        Grid.SetColumn(alarmStatusStack, 2);
                        
                        if(!fireStatusStack.IsVisible)
                        {
                            Grid.SetColumn(heatingStatusStack, 0);
                            Grid.SetColumn(alarmStatusStack, 1);

                            if(!heatingStatusStack.IsVisible)
                            {
                                Grid.SetColumn(alarmStatusStack, 0);
                            }
                            else
                            {
                                Grid.SetColumn(heatingStatusStack, 0);
                                Grid.SetColumn(alarmStatusStack, 1);
                            }
                        }
                        else
                        {
                            Grid.SetColumn(fireStatusStack, 0);
                            Grid.SetColumn(heatingStatusStack, 1);
                            Grid.SetColumn(alarmStatusStack, 2);
                        }
                    }
                    else if(!fireStatusStack.IsVisible)
                    {
                        Grid.SetColumn(accessStatusStack, 0);
                        Grid.SetColumn(heatingStatusStack, 1);
                        Grid.SetColumn(alarmStatusStack, 2);

                        if (!heatingStatusStack.IsVisible)
                        {
                            Grid.SetColumn(alarmStatusStack, 1);
                        }
                        else
                        {
                            Grid.SetColumn(accessStatusStack, 0);
                            Grid.SetColumn(heatingStatusStack, 1);
                            Grid.SetColumn(alarmStatusStack, 2);
                        }
                    }
                    else if(!heatingStatusStack.IsVisible)
                    {
                        Grid.SetColumn(accessStatusStack, 0);
                        Grid.SetColumn(fireStatusStack, 1);
                        Grid.SetColumn(alarmStatusStack, 2);

                    }
                    else if(!alarmStatusStack.IsVisible)
                    {
                        Grid.SetColumn(accessStatusStack, 0);
                        Grid.SetColumn(fireStatusStack, 1);
                        Grid.SetColumn(heatingStatusStack, 2);
                    }
                    else
                    {
                        // With all four shown, the stacks fill columns 0 to 3.
                        Grid.SetColumn(accessStatusStack, 0);
                        Grid.SetColumn(fireStatusStack, 1);
                        Grid.SetColumn(heatingStatusStack, 2);
                        Grid.SetColumn(alarmStatusStack, 3);
                    }       
                }
                quickStatusIndicator.IsVisible = false;
            }
            else
            {
                // Without a permission entry for the site, only the tiles and lists are hidden;
                // the status panel is left as it was.
                scanQRBorder.IsVisible = false;
                createTasksBorder.IsVisible = false;
                openGateBorder.IsVisible = false;
                quickLinksLabel.IsVisible = false;
                quickLinksBorder.IsVisible = false;
                openTasksBorder.IsVisible = false;
                openTasksLabel.IsVisible = false;
                remindersStack.IsVisible = false;
                accessesStack.IsVisible = false;
                buttonsStack.IsVisible = false;
            }
        });
        
		// The async delegate returns at its first await, so loading continues after this method
		// has returned.
		base.OnAppearing();
    }

    /// <summary>
    /// The first refresh fires five minutes after the call and then every five minutes until the
    /// timer is replaced.
    /// </summary>
    private void StartTimer()
    {
        _timer?.Dispose();
        _timer = new Timer(async e =>
        {
            await LoadDataAsync();
        }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
    }

    /// <summary>
    /// Re-runs the full appearing logic. The try block covers only the call itself; the loading
    /// runs inside the delegate that OnAppearing posts, so errors thrown there do not reach this
    /// catch.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            OnAppearing();
        }
        catch (Exception e)
        {
            // Handle errors if any
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Uses an absolute Shell route, so it switches to the scan page rather than pushing it.
    /// </summary>
    async void scanLink_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//ScanQR");
    }

    

    /// <summary>
    /// Opens the task list modally, filtered by the string passed in; openTasks_Clicked uses the
    /// same page with "open".
    /// </summary>
    async void assignedTasks_Clicked(object sender, EventArgs e)
    {
        await this.Navigation.PushModalAsync(new TasksListPage("mytasks"));
    }

    async void openTasks_Clicked(object sender, EventArgs e)
    {
        await this.Navigation.PushModalAsync(new TasksListPage("open"));
    }

    async void selectReminder_Clicked(object sender, SelectionChangedEventArgs e)
    {
        // Only the first selected reminder is used. An empty selection, for example when the
        // selection is cleared, opens nothing.
        var reminder = e.CurrentSelection.Cast<Reminder>().FirstOrDefault();
        if (reminder == null)
            return;

        // A reminder that needs a scan stores its record id in StaticData.recordId for the scan
        // page to pick up, then switches to the scan route instead of opening the task form.
        if (reminder.RequiresScan == true)
        {
            StaticData.recordId = reminder.RecordId;

            await Shell.Current.GoToAsync("//ScanQR");
            return;
        }

        // The task form is opened as a web page in TaskPage. The record id, session token and
        // stored business id are passed as query-string parameters.
        var businessId = Preferences.Get("businessId", 0);

        string strUrl = "https://taskportal.example/new-task.html?i=" + reminder.RecordId.ToString() + "&t=" + StaticData.token + "&b=" + businessId.ToString();

        await this.Navigation.PushModalAsync(new TaskPage(strUrl));
    }

    /// <summary>
    /// Handles a tap on a gate button in the list; an empty selection returns early.
    /// </summary>
    async void selectButton_Clicked(object sender, SelectionChangedEventArgs e)
    {
        var button = e.CurrentSelection.Cast<Button>().FirstOrDefault();
        if (button == null)
            return;

        var response = await Communications.openGate(Preferences.Get("token",""), button.buttonId, 0,0);

        // A false Key is treated as a session failure. The login page is used when a non-empty
        // email and a non-zero businessId are stored; otherwise the app restarts at email entry.
        // Either way, the root page is replaced.
        if (!response.Key)
        {
            if (Preferences.ContainsKey("email") && Preferences.ContainsKey("businessId") && Preferences.Get("email", "") != "" && Preferences.Get("businessId", 0) != 0)
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
            }
        }
        else
        {
            if (Convert.ToBoolean(response.Value["success"]))
            {
                await DisplayAlert("Success", "Gate opened successfully", "OK");
            }
            else
            {
                // Only the text before the first full stop is shown. For example, "Gate offline.
                // Retry later" displays as "Gate offline".
                string message = response.Value["error_message"].ToString().Split('.')[0];
                await DisplayAlert("Error", message, "OK");
            }

        }
    }

    /// <summary>
    /// Pushes onto the app's root navigation stack, not this page's own Navigation.
    /// </summary>
    async void buttonsLink_Clicked(object sender, TappedEventArgs e)
    {
        await Application.Current.MainPage.Navigation.PushAsync(new ButtonsPage());
    }

    /// <summary>
    /// Fetches building states again on each tap rather than reusing those loaded on appearance. It
    /// returns silently if the call fails, no states come back or no "Access" state exists. An
    /// empty Comment is replaced by a default message.
    /// </summary>
    async void accessStatusBtn_Clicked(object sender, EventArgs e)
    {
        var token = Preferences.Get("token", "");
        var siteId = Preferences.Get("siteId", 0);

        var buildingStates = await Communications.GetBuildingStates(token, siteId);

        if (buildingStates == null || buildingStates.States.Count == 0)
        {
            return;
        }

        var state = buildingStates.States.FirstOrDefault(i => i.Type == "Access");

        if (state == null)
        {
            return;
        }

        var comment = state.Comment == "" ? "Access working fine" : state.Comment;

        await DisplayAlert("Access Status", comment, "OK");
    }

    /// <summary>
    /// Same pattern as the access handler, reading the "Fire" state.
    /// </summary>
    async void fireStatusBtn_Clicked(object sender, EventArgs e)
    {
        var token = Preferences.Get("token", "");
        var siteId = Preferences.Get("siteId", 0);

        var buildingStates = await Communications.GetBuildingStates(token, siteId);

        if (buildingStates == null || buildingStates.States.Count == 0)
        {
            return;
        }

        var state = buildingStates.States.FirstOrDefault(i => i.Type == "Fire");

        if (state == null)
        {
            return;
        }

        var comment = state.Comment == "" ? "Fire alarm working fine" : state.Comment;

        await DisplayAlert("Fire Status", comment, "OK");
    }

    /// <summary>
    /// Same pattern, reading the "Heating" state.
    /// </summary>
    async void heatingStatusBtn_Clicked(object sender, EventArgs e)
    {
        var token = Preferences.Get("token", "");
        var siteId = Preferences.Get("siteId", 0);

        var buildingStates = await Communications.GetBuildingStates(token, siteId);

        if (buildingStates == null || buildingStates.States.Count == 0)
        {
            return;
        }

        var state = buildingStates.States.FirstOrDefault(i => i.Type == "Heating");

        if (state == null)
        {
            return;
        }

        var comment = state.Comment == "" ? "Heating working fine" : state.Comment;

        await DisplayAlert("Heating Status", comment, "OK");
    }

    /// <summary>
    /// Same pattern, reading the "Security" state; the status panel's alarm stack shows this same
    /// type.
    /// </summary>
    async void alarmStatusBtn_Clicked(object sender, EventArgs e)
    {
        var token = Preferences.Get("token", "");
        var siteId = Preferences.Get("siteId", 0);

        var buildingStates = await Communications.GetBuildingStates(token, siteId);

        if (buildingStates == null || buildingStates.States.Count == 0)
        {
            return;
        }

        var state = buildingStates.States.FirstOrDefault(i => i.Type == "Security");

        if (state == null)
        {
            return;
        }

        var comment = state.Comment == "" ? "Security working fine" : state.Comment;

        await DisplayAlert("Security Status", comment, "OK");
    }

    async void taskLink_Clicked(object sender, TappedEventArgs e)
    {

        // Opens the task-creation page modally over the home page.
        await this.Navigation.PushModalAsync(new CreateTask());
    }
}
