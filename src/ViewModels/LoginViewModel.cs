/*
 * Exposes a login command that runs OnLoginClicked with the command parameter when invoked.
 */
using EvveLin;
using EvveLin.Services;
using System.Text.Json;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace EvveLin.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public Command LoginCommand { get; }

        public LoginViewModel()
        {
            LoginCommand = new Command(OnLoginClicked);
        }

        async void OnLoginClicked(object obj)
        {
        }
    }
}
