/*
 * Keeps the site's buttons in one static in-memory list that every caller shares for the life of
 * the process. Each async method works synchronously and wraps its result with Task.FromResult.
 * SitesViewModel empties the list when the site changes, and ButtonsViewModel reads it to fill its
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EvveLin.Models;

namespace EvveLin.Services
{
    public static class ButtonDataStore
    {
        static readonly List<Models.Button> Buttons = new List<Models.Button>();

        public static async Task<bool> AddItemAsync(Models.Button button)
        {
            Buttons.Add(button);
            return await Task.FromResult(true);
        }

        public static async Task<bool> DeleteItemAsync(int id)
        {
            // If no button has this id, Find returns null, Remove(null) removes nothing, and the
            // method still returns true.
            var item = Buttons.Find((Models.Button s) => s.buttonId == id);
            Buttons.Remove(item);
            return await Task.FromResult(true);
        }

        public static async Task<bool> UpdateItemAsync(Models.Button button)
        {
            var item = Buttons.Find((Models.Button s) => s.buttonId == button.buttonId);
            // Update is remove-then-append, so the updated button moves to the end of the list; if
            // no old entry matched, this simply adds it.
            Buttons.Remove(item);
            Buttons.Add(button);

            return await Task.FromResult(true);
        }

        public static async Task<Models.Button> GetItemAsync(int id)
        {
            return await Task.FromResult(Buttons.FirstOrDefault(s => s.buttonId == id));
        }

        public static async Task<IEnumerable<Models.Button>> GetItemsAsync(bool forceRefresh = false)
        {
            // Hands back the live list itself and ignores forceRefresh, so later adds or deletes
            // show through any reference a caller keeps.
            return await Task.FromResult(Buttons);
        }
        public static void ClearItems()
        {
            Buttons.Clear();
        }
    }
}
