using EvveLin.Services;
using EvveLin.Models;

namespace EvveLin.Views;

public partial class SetupTaskPage : ContentPage
{
    readonly string _qr;

    /// <summary>
    /// Sets up a task for the chosen site from a template; qr is the scanned text, or "" when set
    /// up manually.
    /// </summary>
    public SetupTaskPage(string qr)
    {
        InitializeComponent();
        _qr = qr;
        Resources["backgroundColor"] = Color.FromArgb(Preferences.Get("background_color", "#F3F3F3"));
        Resources["headerFontColor"] = Color.FromArgb(Preferences.Get("header_font_color", "#303030"));
        Resources["buttonColor"] = Color.FromArgb(Preferences.Get("button_background_color", "#303030"));
        Resources["buttonTextColor"] = Color.FromArgb(Preferences.Get("button_font_color", "#FFFFFF"));
        Shell.SetNavBarIsVisible(this, false);

        // The position is looked up while the form is filled in, and read when the task is saved.
        GeolocationService.GetGeoLocation();

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            templates.ItemsSource = await Communications.GetTaskTemplates(Preferences.Get("token", ""));
        });
    }

    private async void templates_SelectionChanged(object sender, EventArgs e)
    {
        var template = (TaskTemplate)templates.SelectedItem;
        if (template == null)
        {
            return;
        }
        schedules.ItemsSource = await Communications.GetTaskTemplateSchedules(Preferences.Get("token", ""), template.Id);
    }

    private async void save_Clicked(object sender, EventArgs e)
    {
        var template = (TaskTemplate)templates.SelectedItem;
        // With no template picked the button does nothing.
        if (template == null)
        {
            return;
        }
        var scheduleIds = schedules.SelectedItems.Cast<TaskTemplateSchedule>().Select(s => s.Id).ToList();
        var location = GeolocationService._location;
        var result = await Communications.CreateTaskType(Preferences.Get("token", ""), Preferences.Get("siteId", 0), template.Id, _qr,
            taskName.Text, location?.Latitude ?? 0, location?.Longitude ?? 0, scheduleIds, new List<int>());
        await DisplayAlert(result.Key ? "Success" : "Error", result.Value, "OK");
        if (result.Key)
        {
            await Navigation.PopModalAsync();
        }
    }

    private async void goHome_clicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
