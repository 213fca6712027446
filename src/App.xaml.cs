using EvveLin.Services;
using Microsoft.Maui.Controls.Compatibility;

namespace EvveLin
{
    public partial class App : Application
    {
        public App()
        {
            // Registered before InitializeComponent so the service resolves during page setup.
            DependencyService.Register<IMessageService, MessageService>();
            InitializeComponent();

            DependencyService.Register<MockDataStore>();

            // A password remembered in SecureStorage (where LoginPage keeps it) or in Preferences
            // opens the sign-in page; a saved but empty one counts as none, so the user goes back to
            // the email screen.
            if ((Preferences.ContainsKey("password") && Preferences.Get("password", "") != "")
                || (SecureStorage.Default.GetAsync("password").Result ?? "") != "")
            {
                MainPage = new NavigationPage(new LoginPage()) { BarBackgroundColor = Color.FromHex("#F3F3F3") };
            }
            else
            {
                MainPage = new NavigationPage(new AddEmailPage()) { BarBackgroundColor = Color.FromHex("#F3F3F3") };
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
