/*
 * Models a task as nested records: the task definition (Record), the entry raised from it
 * (Recordentry), its type, status and site. The top class ties these together with the assigned
 * person, the created time in text and numeric form, and deadline and reminder-window fields with
 * flags for whether a deadline is set, passed or missed. The types hold data only; nothing here
 * computes the derived fields, so any text form and its numeric partner are kept in step only by
 * whoever fills them in.
 */
using System;

namespace EvveLin.Models
{
    public class DalvetecTask
    {
        public Record Record { get; set; }
        public Recordentry RecordEntry { get; set; }
        public bool Assigned { get; set; }
        public string PersonId { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public Recordtype RecordType { get; set; }
        public string CreatedAsStr { get; set; }
        public double CreatedAsNbr { get; set; }
        public bool DeadlineSet { get; set; }
        public string DeadlineAsStr { get; set; }
        public double DeadlineAsNbr { get; set; }
        public string ToDeadline { get; set; }
        public bool DeadlinePassed { get; set; }
        public bool DeadlineMissed { get; set; }
        public int ReminderId { get; set; }
        /// <summary>
        /// The reminder check and reminder show fields are typed object, so their shape is not
        /// fixed here, while their AsNbr partners are plain doubles.
        /// </summary>
        public object ReminderCheckFrom { get; set; }
        public double ReminderCheckFromAsNbr { get; set; }
        public object ReminderCheckTo { get; set; }
        public double ReminderCheckToAsNbr { get; set; }
        public object ToReminderCheck { get; set; }
        public object ToReminderShow { get; set; }
        public Recordstatus RecordStatus { get; set; }
        public SiteInfo Site { get; set; }
    }

    public class Record
    {
        public int RecordSiteId { get; set; }
        public int BusinessId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int RecordTypeId { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Here Deadline is a bool beside a separate int DeadlineHours, whereas
        /// Recordentry.Deadline is a DateTime, so fields with the same name in the two classes do
        /// not share a type.
        /// </summary>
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

    /// <summary>
    /// An entry raised from a Record and linked to it by RecordId and RecordTypeId. Its DateTime
    /// fields are not nullable, so a close time or deadline that is never set reads as
    /// DateTime.MinValue.
    /// </summary>
    public class Recordentry
    {
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public int SiteId { get; set; }
        public int RecordId { get; set; }
        public int RecordTypeId { get; set; }
        public DateTime Created { get; set; }
        public string CreatedById { get; set; }
        public string EmployeeAssignedTo { get; set; }
        public int RecordStatusId { get; set; }
        /// <summary>
        /// ParentRecordId is a plain int, so an entry with no parent holds 0 unless it is set
        /// otherwise.
        /// </summary>
        public int ParentRecordId { get; set; }
        public DateTime ClosedDateTime { get; set; }
        public DateTime Deadline { get; set; }
    }

    /// <summary>
    /// Carries Default versions of the Record settings (allow record only, assign, assign to
    /// person, button names, scan, manual create), plus AnySiteEmployeeCanCreate.
    /// </summary>
    public class Recordtype
    {
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public DateTime Created { get; set; }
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

    public class Recordstatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Site details, with Longitude and Latitude as doubles and Timezone kept as a string; Created
    /// is a non-nullable DateTime.
    /// </summary>
    public class SiteInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int BusinessId { get; set; }
        public string AddressOne { get; set; }
        public string AddressTwo { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string AddressCode { get; set; }
        public string CountryCode { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public DateTime Created { get; set; }
        public bool Active { get; set; }
        public string Timezone { get; set; }
        public string Reference { get; set; }
    }
}
