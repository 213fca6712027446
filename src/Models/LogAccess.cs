/*
 * Holds one raw access-log record. The LogAccess-prefixed fields describe the access event
 * (direction, site, gate, device, access and person types, test flag and site entry or exit), and
 * the remaining fields are general log data with time, member, position and business.
 */
namespace EvveLin.Models
{
    public class LogAccess
    {
        public int LogAccessAccessDirectionId { get; set; }
        public bool LogAccessAccess { get; set; }
        public int LogAccessSiteId { get; set; }
        public int LogAccessGateId { get; set; }
        public bool LogAccessTest { get; set; }
        public int LogAccessAccessDeviceId { get; set; }
        public int LogAccessAccessTypeId { get; set; }
        public int LogAccessPersonTypeId { get; set; }
        public bool LogAccessSiteEntryExit { get; set; }
        public int Id { get; set; }
        public DateTime Created { get; set; }
        public string MemberId { get; set; }
        public string Description { get; set; }
        public int LogTypeId { get; set; }
        /// <summary>
        /// Ip and UserAgent are typed object, so their shape is not fixed by this class.
        /// </summary>
        public object Ip { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int BusinessId { get; set; }
        public object UserAgent { get; set; }
    }
}
