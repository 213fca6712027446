using System;
using System.ComponentModel;
using EvveLin.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui;

namespace EvveLin.ViewModels
{
    /// <summary>
    /// Backs the new-item form: Save is enabled only while both Text and Description hold non-blank
    /// text, and saving adds an Item to DataStore and then returns to the previous page.
    /// </summary>
    public class NewItemViewModel : BaseViewModel
    {
        private string text;
        private string description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change, including IsBusy or Title, makes bindings re-query
            // ValidateSave, so the Save button tracks typing.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        private bool ValidateSave()
        {
            // Whitespace-only text counts as empty, so "  " in either field keeps Save disabled.
            return !String.IsNullOrWhiteSpace(text)
                && !String.IsNullOrWhiteSpace(description);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            Item newItem = new Item()
            {
                Id = Guid.NewGuid().GetHashCode(),
                Text = Text,
                Description = Description
            };

            // The add is awaited before popping the page, so the list shown next already holds the
            // new item.
            await DataStore.AddItemAsync(newItem);

            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
    }
}
