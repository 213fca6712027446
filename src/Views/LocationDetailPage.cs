/*
 * Builds a MAUI page whose bindings resolve against its own newly created SiteDetailViewModel.
 */
using EvveLin.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace EvveLin.Views
{
    public partial class LocationDetailPage : ContentPage
    {
        public LocationDetailPage()
        {
            InitializeComponent();
            // Each page instance gets a fresh view model, so no state carries between visits.
            BindingContext = new SiteDetailViewModel();
        }
    }
}
