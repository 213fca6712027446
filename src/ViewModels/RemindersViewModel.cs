/*
 * Drives the reminders list. LoadItemsCommand refills Items from ReminderDataStore, and selecting
 * or tapping a reminder sends the user to the ScanQR route when it needs a scan. It follows the
 * same selection-reset and busy-flag pattern as the button list.
 */
using EvveLin.Models;
using EvveLin.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace EvveLin.ViewModels
{
    public class RemindersViewModel : BaseViewModel
    {

        private Reminder _selectedItem;
        private readonly IMessageService _messageService;
        private CancellationTokenSource _cancelTokenSource;

        public ObservableCollection<Reminder> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddItemCommand { get; }
        public Command<Reminder> ItemTapped { get; }

        public RemindersViewModel()
        {
            _messageService = DependencyService.Get<IMessageService>();
            Title = "Access";
            Items = new ObservableCollection<Reminder>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Reminder>(OnItemSelected);

            AddItemCommand = new Command(OnAddItem);
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                Items.Clear();
                // Items was cleared just before, so a reload replaces the list rather than
                // extending it.
                var items = await ReminderDataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed; finally still clears IsBusy so the refresh indicator
                // stops.
                ;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Reminder SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Called even when the value did not change, so reselecting a reminder repeats the
                // navigation.
                OnItemSelected(value);
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Resetting to null lets the same reminder be chosen again; OnItemSelected ignores the
            // null.
            SelectedItem = null;
        }

        async void OnAddItem(object obj)
        {
        }

        async void OnItemSelected(Reminder item)
        {
            if (item == null)
                return;
            // Reminders with RequiresScan false or null do nothing when selected.
            if(item.RequiresScan == true)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("//ScanQR");
                });
            }
        }

    }
}
