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

    /// <summary>
    /// Closes the page when it was pushed as a modal; as the shell's own page it goes to Home.
    /// </summary>
    private async void goHome_clicked(object sender, EventArgs e)
    {
        if (Navigation.ModalStack.Contains(this))
            await Navigation.PopModalAsync();
        else
            await Shell.Current.GoToAsync("//HomePage");
    }
}
