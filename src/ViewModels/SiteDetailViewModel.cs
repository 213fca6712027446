using System;
using EvveLin.Models;
using EvveLin.Services;
using Microsoft.Maui.Controls;

namespace EvveLin.ViewModels
{

    /// <summary>
    /// Shell navigation fills SiteId from the "SiteId" query parameter.
    /// </summary>
    [QueryProperty(nameof(SiteId), "SiteId")]
    public class SiteDetailViewModel : BaseViewModel
    {
        private string siteName;
        private int siteId;
        

        public string SiteName
        {
            get => siteName;
            set => SetProperty(ref siteName, value);
        }

        public int SiteId
        {
            get => siteId;
            // Bypasses SetProperty, so no notification is raised for SiteId itself; LoadItemId
            // assigns only the field with the stored id, so it starts no second load.
            set
            {
                siteId = value;
                LoadItemId(value);
            }
        }

        /// <summary>
        /// Errors, including a site that is not found, are swallowed and the previous name stays
        /// shown.
        /// </summary>
        public async void LoadItemId(int itemId)
        {
            try
            {
                var item = await SiteDataStore.GetItemAsync(itemId);
                siteId = item.siteId;
                SiteName = item.siteName;
            }
            catch (Exception)
            {
            }
        }
    }
}
