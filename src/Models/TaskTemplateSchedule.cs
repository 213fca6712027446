/*
 * Describes a schedule in two layers: TaskTemplateSchedule carries display text (From, To, repeat
 * frequency, completion windows, monthly or yearly day names) with numeric forms of From and To,
 * while Schedule holds the raw settings. Schedule groups its fields by frequency: day and week
 * counts with one flag per weekday, month and year counts with either an on-date value or a
 * specific-day choice, and minute offsets before and after.
 */
namespace EvveLin.Models
{
    public class TaskTemplateSchedule
    {
        public Schedule Schedule { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string From { get; set; }
        /// <summary>
        /// FromAsNbr and ToAsNbr are float here, while the other models use double for their
        /// numeric forms.
        /// </summary>
        public float FromAsNbr { get; set; }
        public bool HasTo { get; set; }
        public string To { get; set; }
        public float ToAsNbr { get; set; }
        public string RepeatFrequencyName { get; set; }
        public string ValidCompletionPeriodBefore { get; set; }
        public string ValidCompletionPeriodAfter { get; set; }
        public bool HasMonthlyScheduleSpecificDay { get; set; }
        public object MonthlyOnWhichName { get; set; }
        public string MonthlyOnWhichDayName { get; set; }
        public bool HasYearlyScheduleSpecificDay { get; set; }
        public object YearlyOnWhichName { get; set; }
        public string YearlyOnWhichDayName { get; set; }
    }

    public class Schedule
    {
        public int Id { get; set; }
        public int RecordTypeId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public int BusinessId { get; set; }
        public int SiteId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public bool Repeat { get; set; }
        /// <summary>
        /// The start time is split into StartHour and StartMinute, for example 9 and 30 for half
        /// past nine.
        /// </summary>
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public object StartDayName { get; set; }
        public int ScheduleFrequencyId { get; set; }
        public int ScheduleFrequency { get; set; }
        public int EveryXDays { get; set; }
        public int EveryXWeeks { get; set; }
        /// <summary>
        /// The seven weekday flags are independent, so any mix of days can be set at once.
        /// </summary>
        public bool FrequencyDayMonday { get; set; }
        public bool FrequencyDayTuesday { get; set; }
        public bool FrequencyDayWednesday { get; set; }
        public bool FrequencyDayThursday { get; set; }
        public bool FrequencyDayFriday { get; set; }
        public bool FrequencyDaySaturday { get; set; }
        public bool FrequencyDaySunday { get; set; }
        public int EveryXMonths { get; set; }
        public int FrequencyMonthOnDate { get; set; }
        public int FrequencyMonthSpecificDayWhichId { get; set; }
        /// <summary>
        /// Despite the Name suffix, these day-name fields are ints, unlike MonthlyOnWhichDayName
        /// above, which is a string.
        /// </summary>
        public int FrequencyMonthSpecificDayName { get; set; }
        public int EveryXYears { get; set; }
        public object FrequencyYearMonthName { get; set; }
        public int FrequencyYearOnDate { get; set; }
        public int FrequencyYearSpecificDayWhichId { get; set; }
        public int FrequencyYearSpecificDayName { get; set; }
        /// <summary>
        /// Both check periods count minutes, so values of 15 and 30 add up to 45 minutes in total.
        /// </summary>
        public int CheckPeriodBeforeMins { get; set; }
        public int CheckPeriodAfterMins { get; set; }
        public DateTime LastReminderDateTime { get; set; }
    }
}
