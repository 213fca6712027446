/*
 * Builds the main tab shell only when a stored email, token and nonzero business id exist, and
 * otherwise swaps the main page to email entry. Once built, it fetches businesses if none are
 * cached. On the main thread it then loads the member for the stored token and sends the user to
 * location selection when no site is saved. Otherwise it sets tab visibility from that member's
 * site permissions and applies branding colors from preferences to shell resources.
 */
using System.Linq;
using EvveLin.Models;
using EvveLin.Services;
using EvveLin.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace EvveLin
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // A missing key, an empty email or token, or a business id of 0 each counts as not
            // signed in.
            if (!Preferences.ContainsKey("email") || !Preferences.ContainsKey("token") || !Preferences.ContainsKey("businessId")
                || Preferences.Get("email", "") == "" || Preferences.Get("token", "") == "" || Preferences.Get("businessId", 0) == 0)
            {
                // The caller sets this shell as the main page when the constructor returns, so email
                // entry replaces it afterwards; returning before InitializeComponent leaves it unbuilt.
                Dispatcher.Dispatch(() => Application.Current.MainPage = new NavigationPage(new AddEmailPage()));
                return;
            }

            InitializeComponent();

            // Businesses are fetched only when none are cached. The callback is queued, so
            // construction continues without waiting, and a failed fetch later replaces the shell
            // with email entry.
            if (StaticData.businesses == null)
            {
                string email = Preferences.Get("email", "");
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (!await Communications.getBusinesses(email))
                    {
                        Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                    }
                });
            }

            string token = Preferences.Get("token", "");
            if (token.Equals(""))
            {
                Application.Current.MainPage = new NavigationPage(new AddEmailPage());
                return;
            }

            // Member, permissions and branding need awaited calls, so they run in a queued
            // main-thread callback after the constructor returns.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                StaticData.token = token;
                StaticData.member = await Communications.GetMember(token);

                int siteId = Preferences.Get("siteId", 0);
                // 0 is the fallback when no site was ever saved. The user is pushed to location
                // selection, and permissions and branding are skipped.
                if (siteId == 0)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new LocationsPage(""));
                    return;
                }

                // FirstOrDefault yields null when the member has no entry for this site, leaving
                // tab visibility unchanged.
                SitePermissions permissions = StaticData.member.SitePermissions.Where(x => x.SiteId == siteId).FirstOrDefault();
                if (permissions != null)
                {
                    // Any one flag shows scanning. For example, hasTasks alone shows scanQR while
                    // setupTasks stays hidden.
                    scanQR.IsVisible = permissions.hasAccess || permissions.hasTasks || permissions.hasManageTasks;
                    setupTasks.IsVisible = permissions.hasManageTasks;
                }

                await Communications.getBranding(token);

                // Colors are read only after getBranding completes, each falling back to its hex
                // default. The tab bar value stays a string, while the others become Color
                // objects.
                string tabBarColor = Preferences.Get("button_background_color", "#FF4E02");
                Resources["tabBarBackColor"] = tabBarColor;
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
            });
        }
    }
}
