namespace EvveLin.Views;

public partial class TaskPage : ContentPage
{
    public TaskPage() : this("")
    {
    }

    /// <summary>
    /// Shows the task's web form at the given address.
    /// </summary>
    public TaskPage(string url)
    {
        InitializeComponent();
        Shell.SetNavBarIsVisible(this, false);
        webView.Source = url;
    }

    private async void goHome_clicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
