/*
 * A simple item with an Id, which MockDataStore uses as its lookup key, plus a text and a
 * description.
 */
namespace EvveLin.Models
{
    public class Item
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
