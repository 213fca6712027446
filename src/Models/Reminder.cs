/*
 * Holds one reminder: its site, the record it belongs to, whether it needs a scan, display names,
 * and the deadline as text.
 */
namespace EvveLin.Models
{
    public class Reminder
    {
        public int SiteId { get; set; }
        public int RecordId { get; set; }
        public bool RequiresScan { get; set; }
        public string Name { get; set; }
        public string RecordName { get; set; }
        public string RecordTypeName { get; set; }
        public string TaskName { get; set; }
        public string DeadlineAsString { get; set; }

        public Reminder(int siteId, int recordId, bool requiresScan, string name, string recordname, string recordtypename, string taskname, string deadlineAsString)
        {
            SiteId = siteId;
            // RecordId is the key ReminderDataStore uses to find, update and delete reminders, so
            // two reminders with the same RecordId cannot be told apart there.
            RecordId = recordId;
            RequiresScan = requiresScan;
            Name = name;
            RecordName = recordname;
            RecordTypeName = recordtypename;
            TaskName = taskname;
            DeadlineAsString = deadlineAsString;
        }
    }
}
