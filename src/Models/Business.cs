/*
 * Pairs a business id with its name, and the constructor requires both values.
 */
namespace EvveLin.Models
{
    public class Business
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public Business(int id, string Name)
        {
            Id = id;
            this.Name = Name;
        }
    }
}
