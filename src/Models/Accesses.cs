/*
 * Holds one access-log row for display: the raw LogAccess record, ready-made text for names, site,
 * gate, device type and direction, yes/no strings for access and test, a colour, and a text and a
 * numeric form of the local creation time.
 */
namespace EvveLin.Models
{
    public class Accesses
    {
        public LogAccess? LogAccess { get; set; }
        public string? LocalCreatedAsStr { get; set; }
        public double LocalCreatedAsNbr { get; set; }
        public string? FirstName { get; set; }
        public string? Surname { get; set; }
        public string? SiteName { get; set; }
        public string? GateName { get; set; }
        public string? AccessDeviceTypeName { get; set; }
        public string? AccessDeviceDirectionName { get; set; }
        public string? AccessAsYesNo { get; set; }
        public string? TestAsYesNo { get; set; }
        public string? Colour { get; set; }
    }
}
