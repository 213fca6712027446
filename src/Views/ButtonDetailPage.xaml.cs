/*
 * Page whose bindings come from a new ButtonDetailViewModel created in the constructor.
 */
using EvveLin.ViewModels;

namespace EvveLin.Views;

public partial class ButtonDetailPage : ContentPage
{
    public ButtonDetailPage()
    {
        InitializeComponent();


        BindingContext = new ButtonDetailViewModel();
    }
}
