/*
 * Keeps reminders in one static list for the life of the app, keyed by RecordId. Add, update,
 * delete and clear complete at once and always return true, and nothing stops two reminders from
 * sharing a RecordId.
 */
using EvveLin.Models;


namespace EvveLin.Services
{
    public static class ReminderDataStore
    {

        static readonly List<Reminder> Reminders = new List<Reminder>();


        public static async Task<bool> AddItemAsync(Reminder reminder)
        {
            Reminders.Add(reminder);
            return await Task.FromResult(true);
        }


        public static async Task<bool> DeleteItemAsync(int id)
        {
            // Find yields null when no reminder matches, and passing null to Remove finds no entry
            // unless null itself was added, so deleting an unknown id quietly does nothing.
            var oldItem = Reminders.Find(s => s.RecordId == id);
            Reminders.Remove(oldItem);
            return await Task.FromResult(true);

        }



        public static async Task<bool> UpdateItemAsync(Reminder reminder)
        {
            // Update is remove-then-append, so a RecordId with no match simply adds the reminder
            // at the end.
            var oldItem = Reminders.Find(s => s.RecordId == reminder.RecordId);
            Reminders.Remove(oldItem);
            Reminders.Add(reminder);
            return await Task.FromResult(true);

        }

        public static async Task<Reminder> GetItemAsync(int id)
        {
            return await Task.FromResult(Reminders.FirstOrDefault(s => s.RecordId == id));
        }

        public static async Task<IEnumerable<Reminder>> GetItemsAsync(bool forceRefresh = false)
        {
            // The static list itself is returned, so callers see every later change to it.
            return await Task.FromResult(Reminders);
        }
        public static async Task<bool> ClearAsync()
        {
            Reminders.Clear();
            return await Task.FromResult(true);
        }
    }
}
