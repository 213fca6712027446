using System;
using EvveLin.Models;
using EvveLin.Services;
using Microsoft.Maui.Controls;

namespace EvveLin.ViewModels
{
    /// <summary>
    /// Shell navigation sets ButtonId from the "ButtonId" query parameter, which triggers the load.
    /// </summary>
    [QueryProperty(nameof(ButtonId), "ButtonId")]
    public class ButtonDetailViewModel : BaseViewModel
    {
        private string buttonName;
        private int buttonId;


        public string ButtonName
        {
            get => buttonName;
            set => SetProperty(ref buttonName, value);
        }

        public int ButtonId
        {
            get => buttonId;
            // No SetProperty here, so ButtonId raises no change notification; the load below sets
            // only the field, so it starts no second load.
            set
            {
                buttonId = value;
                LoadItemId(value);
            }
        }

        /// <summary>
        /// A missing id makes the store return null, and the resulting exception is swallowed,
        /// leaving the old name.
        /// </summary>
        public async void LoadItemId(int itemId)
        {
            try
            {
                var item = await ButtonDataStore.GetItemAsync(itemId);
                buttonId = item.buttonId;
                ButtonName = item.buttonName;
            }
            catch (Exception)
            {
            }
        }
    }
}
