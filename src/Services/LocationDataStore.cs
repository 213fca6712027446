/*
 * Keeps locations in an in-memory list keyed by _siteId. Add, update and delete complete at once
 * and always report true, whether or not a match was found, and a lookup miss returns null.
 */
using EvveLin.Models;
using System.Collections;

namespace EvveLin.Services
{
    public class LocationDataStore : IDataStore<Location>
    {
        readonly List<Location> items;

        public LocationDataStore()
        {
            items = new List<Location>();
        }

        public async Task<bool> AddItemAsync(Location item)
        {
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Location item)
        {
            // Update removes the first match and appends the new item, so it moves to the end; for
            // example, [A(1), B(2)] updated with A'(1) becomes [B, A'], and an id with no match
            // simply adds the item.
            var oldItem = items.Where((Location arg) => arg._siteId == item._siteId).FirstOrDefault();
            items.Remove(oldItem);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(int id)
        {
            var oldItem = items.Where((Location arg) => arg._siteId == id).FirstOrDefault();
            items.Remove(oldItem);

            return await Task.FromResult(true);
        }

        public async Task<Location> GetItemAsync(int id)
        {
            return await Task.FromResult(items.FirstOrDefault(s => s._siteId == id));
        }

        public async Task<IEnumerable<Location>> GetItemsAsync(bool forceRefresh = false)
        {
            // The live list is returned, so callers see later changes to it; forceRefresh is
            // ignored.
            return await Task.FromResult(items);
        }

        public void ClearItems(bool forceRefresh = false)
        {
            items.Clear();
        }
    }
}
