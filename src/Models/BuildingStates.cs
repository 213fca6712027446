/*
 * Wraps a list of building states, each with a type, an active flag, a state text and a comment;
 * States stays null until assigned.
 */
namespace EvveLin.Models
{
    public class BuildingStates
    {
        public List<BuildingState> States { get; set; }
    }
    public class BuildingState
    {
        public string Type { get; set; }
        public bool Active { get; set; }
        public string State { get; set; }
        public string Comment { get; set; }
    }
}
