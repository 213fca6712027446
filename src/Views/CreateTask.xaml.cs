/*
 * Lets the user pick a task type and open a task form for it. The constructor applies stored
 * colour preferences, hides the navigation bar, then loads task types for the stored site, or goes
 * to the locations page when no site is stored. Adding a task builds a URL from the selected type,
 * the stored token and the business id, and opens it in a modal TaskPage.
 */
using EvveLin.Services;
using EvveLin.Models;


namespace EvveLin.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreateTask : ContentPage
{
	public CreateTask()
	{
		InitializeComponent();
        // Each colour preference falls back to the given hex when unset and is stored under a page
        // resource key.
        string backgroundColorHex = Preferences.Get("background_color", "#F3F3F3");
        Resources["backgroundColor"] = Microsoft.Maui.Graphics.Color.FromArgb(backgroundColorHex);

        string headerFontColorHex = Preferences.Get("header_font_color", "#303030");
        Resources["headerFontColor"] = Microsoft.Maui.Graphics.Color.FromArgb(headerFontColorHex);

        string buttonColorHex = Preferences.Get("button_background_color", "#303030");
        Resources["buttonColor"] = Microsoft.Maui.Graphics.Color.FromArgb(buttonColorHex);

        string buttonTextColorHex = Preferences.Get("button_font_color", "#FFFFFF");
        Resources["buttonTextColor"] = Microsoft.Maui.Graphics.Color.FromArgb(buttonTextColorHex);
        Shell.SetNavBarIsVisible(this, false);

        // Queued so the constructor returns before the task types arrive.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            string token = Preferences.Get("token", "");
            int siteId = Preferences.Get("siteId", 0);
            // 0 is the default Get returns when no site id has been stored.
            if (siteId == 0)
            {
                // No task types are requested for siteId 0.
                await Shell.Current.GoToAsync($"//LocationsPage");
                return;
            }
            
            tasktypes.ItemsSource = await Communications.GetTaskTypes(token, siteId);
        });

    }

    private void tasktypes_SelectionChanged(object sender, EventArgs e)
    {
    }

    private async void addTask_Clicked(object sender, EventArgs e)
    {
        var selectedItem = (TaskTypes)tasktypes.SelectedItem;
        // With no type selected, the button does nothing.
        if (selectedItem == null)
        {
            return;
        }
        string token = Preferences.Get("token", "");
        int businessId = Preferences.Get("businessId", 0);

        var url = "https://tasks-api.example/new-task.html?i=" + selectedItem.Id + "&t=" + token + "&b=" + businessId;
        // Logs the same URL with the token masked.
        System.Console.WriteLine("https://tasks-api.example/new-task.html?i=" + selectedItem.Id + "&t=***&b=" + businessId);
        await Navigation.PushModalAsync(new TaskPage(url));
    }

    private async void goHome_clicked(object sender, EventArgs e)
    {
        // Pops the top page off the modal stack.
        await Navigation.PopModalAsync();
    }
}
