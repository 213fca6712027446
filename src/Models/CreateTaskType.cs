/*
 * Gathers the values for creating a task at a site: site and template ids, QR text, name,
 * position, and the schedule and employee-group ids to link to it; the class is internal to its
 * assembly.
 */
using System.Collections.Generic;

namespace EvveLin.Models
{
    internal class CreateTaskType
    {
        public int siteId { get; set; }
        public int taskTemplateId { get; set; }
        public string qr { get; set; }
        public string name { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public List<int> scheduleIds { get; set; }
        public List<int> employeeGroupIds { get; set; }

        public CreateTaskType(int siteId, int taskTemplateId, string qr, string name, double latitude, double longitude,
            List<int> scheduleIds, List<int> employeeGroupIds)
        {
            this.siteId = siteId;
            this.taskTemplateId = taskTemplateId;
            this.qr = qr;
            this.name = name;
            this.latitude = latitude;
            this.longitude = longitude;
            // The lists are stored by reference, not copied, so later changes the caller makes to
            // them show up here too.
            this.scheduleIds = scheduleIds;
            this.employeeGroupIds = employeeGroupIds;
        }
    }
}
