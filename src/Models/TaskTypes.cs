/*
 * Describes a task type at a site. Its fields match Record in the task models one for one,
 * including Deadline as a bool with DeadlineHours as a separate int, so a change to one shape may
 * need the same change in the other.
 */
namespace EvveLin.Models
{
    public class TaskTypes
    {
        public int RecordSiteId { get; set; }
        public int BusinessId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int RecordTypeId { get; set; }
        public DateTime Created { get; set; }
        public bool Deadline { get; set; }
        public int DeadlineHours { get; set; }
        public bool AllowRecordOnly { get; set; }
        public bool AllowAssign { get; set; }
        public bool AllowAssignToPerson { get; set; }
        public string ButtonRecordName { get; set; }
        public string ButtonAssignName { get; set; }
        public bool RequiresScan { get; set; }
        public bool AllowManualCreate { get; set; }
        public bool AnySiteEmployeeCanManualCreate { get; set; }
        public bool Active { get; set; }
    }
}
