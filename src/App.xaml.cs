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

            // A saved but empty password counts as none, so the user goes back to the email
            // screen.
            if (Preferences.ContainsKey("password") && Preferences.Get("password", "") != "")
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
