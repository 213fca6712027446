/*
 * Shows a list of tasks: the open tasks of the saved site when the constructor gets "open",
 * otherwise the user's own assigned tasks. The constructor applies saved colour preferences to the
 * page resources, then loads the tasks and fills the collection. Selecting a task either sends the
 * user to QR scanning or opens a modal page for its record entry. Every fetch and link uses the
 * shared StaticData token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveLin.Services;
using EvveLin.Models;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Plugin.Maui.Biometric;
using Microsoft.Maui.Storage;

namespace EvveLin.Views;

public partial class TasksListPage : ContentPage
{

    public TasksListPage(String type)
    {
        InitializeComponent();
        List<DalvetecTask>? tasks = new List<DalvetecTask>();
        // Loading runs as an async lambda because a constructor cannot await the network calls.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
           
            // Each colour falls back to its default when no preference has been saved.
            string buttonColor = Preferences.Get("button_background_color", "#303030");
            Resources["buttonColor"] = Color.FromArgb(buttonColor);

            string buttonTextColor = Preferences.Get("button_font_color", "#FFFFFF");
            Resources["buttonTextColor"] = Color.FromArgb(buttonTextColor);

            string backgroundColor = Preferences.Get("background_color", "#F3F3F3");
            Resources["backgroundColor"] = Color.FromArgb(backgroundColor);

            string headerFontColor = Preferences.Get("header_font_color", "#303030");
            Resources["headerFontColor"] = Color.FromArgb(headerFontColor);

            string bodyFontColor = Preferences.Get("body_font_color", "#000000");
            Resources["bodyFontColor"] = Color.FromArgb(bodyFontColor);

            // A siteId of 0 means no site has been chosen yet; the locations page opens instead of
            // either list.
            int siteId = Preferences.Get("siteId", 0);
            if (siteId == 0 && type != "open")
            {
                await Shell.Current.GoToAsync($"//LocationsPage");
                return;
            }
            // The open list pushes LocationsPage onto the navigation stack, while other lists
            // switch to it through a Shell route.
            if (type == "open")
            {
                titleLabel.Text = "Open Tasks";
                if(siteId == 0)
                {
                    await App.Current.MainPage.Navigation.PushAsync(new LocationsPage(""));
                    return;
                }
                tasks = await Communications.GetSiteTasks(StaticData.token, siteId);
            }
            else
            {
                titleLabel.Text = "My assigned Tasks";
                tasks = await Communications.GetMyTasks(StaticData.token);
            }
            // A null result is treated as a failed fetch and gets an error message, while an empty
            // list gets the default no-tasks message.
            if (tasks != null)
            {
                if (tasks.Count == 0)
                {
                    notasksLabel.IsVisible = true;
                }
            }
            else
            {
                notasksLabel.Text = "Could not get tasks, try again later";
                notasksLabel.IsVisible = true;
            }
            // The collection's source is set even when it is null, and the loading indicator is
            // hidden in every branch that reaches this line.
            tasksCollection.ItemsSource = tasks;
            activityIndicator.IsVisible = false;
        });
    }

    async void goHome_clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//HomePage");

    }

    async void selectTask_Clicked(object sender, SelectionChangedEventArgs e)
    {
        // Only the first selected item is used.
        DalvetecTask task = e.CurrentSelection.Cast<DalvetecTask>().ToList()[0];
        if (task.Record.RequiresScan)
        {
            await Shell.Current.GoToAsync("//ScanQR");
        }
        else
        {
            // The record entry id, token and member id are passed as query parameters to the page
            // the modal shows.
            string url = "https://records.example/manage-record-entry.aspx?i="+task.RecordEntry.Id+"&t="+StaticData.token+"&m="+StaticData.member.MemberId;
            await Navigation.PushModalAsync(new TaskPage(url));
        }
       
    }

}
