/*
 * Defines async add, update, delete and lookup by int id for an item store; LocationDataStore and
 * MockDataStore implement it.
 */
namespace EvveLin.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(int id);
        Task<T> GetItemAsync(int id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
