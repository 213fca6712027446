/*
 * Keeps Items in an in-memory list keyed by Id, starting empty. Add, update and delete complete at
 * once and always return true, even when nothing matched.
 */
using EvveLin.Models;
using System.Collections;

namespace EvveLin.Services
{
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items;

        public MockDataStore()
        {
            items = new List<Item>();
        }

        public async Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            // Update removes only the first item with that Id and appends the new one, so it moves
            // to the end; an unknown Id simply adds, and any duplicate Id left by AddItemAsync
            // stays in the list.
            var oldItem = items.Where((Item arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(oldItem);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(int id)
        {
            var oldItem = items.Where((Item arg) => arg.Id == id).FirstOrDefault();
            items.Remove(oldItem);

            return await Task.FromResult(true);
        }

        public async Task<Item> GetItemAsync(int id)
        {
            return await Task.FromResult(items.FirstOrDefault(s => s.Id == id));
        }

        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns the live list, so later adds and removes show through to the caller.
            return await Task.FromResult(items);
        }
    }
}
