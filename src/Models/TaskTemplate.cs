/*
 * Describes a task template: identity, active flag, creation time, and the Default settings for
 * record-only, assign, scan, manual create and button names.
 */
namespace EvveLin.Models
{
    public class TaskTemplate
    {
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// These fields match Recordtype in the task models one for one, so a change to one shape
        /// may need the same change in the other.
        /// </summary>
        public bool DefaultAllowRecordOnly { get; set; }
        public bool DefaultAllowAssign { get; set; }
        public bool DefaultAllowAssignToPerson { get; set; }
        public string DefaultButtonRecordName { get; set; }
        public string DefaultButtonAssignName { get; set; }
        public bool DefaultRequiresScan { get; set; }
        public bool DefaultAllowManualCreate { get; set; }
        public bool DefaultAnySiteEmployeeCanManualCreate { get; set; }
        public bool AnySiteEmployeeCanCreate { get; set; }
    }
}
