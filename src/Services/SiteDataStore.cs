/*
 * Keeps sites in one static list shared across the app, keyed by siteId. Add, update, delete and
 * clear complete at once and always return true, whether or not anything matched.
 */
using EvveLin.Models;


namespace EvveLin.Services
{
    public static class SiteDataStore
    {

        static readonly List<Site> Sites = new List<Site>();


        public static async Task<bool> AddItemAsync(Site site)
        {
            Sites.Add(site);
            return await Task.FromResult(true);
        }


        public static async Task<bool> DeleteItemAsync(int id)
        {
            // An unknown id gives null from Find, and passing null to Remove finds no entry unless
            // null itself was added.
            var oldItem = Sites.Find(s => s.siteId == id);
            Sites.Remove(oldItem);
            return await Task.FromResult(true);

        }



        public static async Task<bool> UpdateItemAsync(Site site)
        {
            // Update removes the first match and appends the new site; for example, [S1, S2]
            // updated with S1' becomes [S2, S1'].
            var oldItem = Sites.Find(s => s.siteId == site.siteId);
            Sites.Remove(oldItem);
            Sites.Add(site);
            return await Task.FromResult(true);

        }

        public static async Task<Site> GetItemAsync(int id)
        {
            return await Task.FromResult(Sites.FirstOrDefault(s => s.siteId == id));
        }

        public static async Task<IEnumerable<Site>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns the shared list itself; forceRefresh is unused both here and in ClearItems.
            return await Task.FromResult(Sites);
        }
        public static async Task<bool> ClearItems(bool forceRefresh = false)
        {
            Sites.Clear();

            return await Task.FromResult(true);
        }
    }
}
