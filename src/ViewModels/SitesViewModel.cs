/*
 * Lets the user pick a site. LoadItemsCommand fills Items from SiteDataStore. Choosing a site
 * clears every stored button, saves the site's id and name to Preferences, and rebuilds the shell
 * so later pages start from the new site.
 */
using EvveLin.Models;
using EvveLin.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace EvveLin.ViewModels
{
    public class SitesViewModel : BaseViewModel
    {

        private Site _selectedItem;
        private readonly IMessageService _messageService;

        public ObservableCollection<Site> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddItemCommand { get; }
        public Command<Site> ItemTapped { get; }

        public SitesViewModel()
        {
            _messageService = DependencyService.Get<IMessageService>();
            Title = "Select Site";
            Items = new ObservableCollection<Site>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Site>(OnItemSelected);

            AddItemCommand = new Command(OnAddItem);
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                Items.Clear();
                // Items is cleared first, so repeated loads do not duplicate sites.
                var items = await SiteDataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed; the finally block still turns IsBusy off.
                ;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Clearing the selection lets the same site be chosen again; null is ignored by
            // OnItemSelected.
            SelectedItem = null;
        }

        public Site SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Runs on every assignment, even when SetProperty saw no change.
                OnItemSelected(value);
            }
        }

        async void OnAddItem(object obj)
        {

        }

        async void OnItemSelected(Site item)
        {
            if (item == null)
                return;

            //Clearing all buttons on change site
            List<Models.Button> buttons = new List<Models.Button>(await ButtonDataStore.GetItemsAsync(true));

            // The loop walks a copy because GetItemsAsync returns the store's live list, and
            // deleting from it while enumerating it would throw InvalidOperationException.
            foreach (Models.Button b in buttons)
            {
                await ButtonDataStore.DeleteItemAsync(b.buttonId);
            }

            // These keys carry the chosen site to later code through Preferences.
            Preferences.Set("siteId", item.siteId);
            Preferences.Set("siteName", item.siteName);
            // A new AppShell replaces the whole main page, discarding the current navigation
            // stack.
            App.Current.MainPage = new AppShell();
        }
    }
}
