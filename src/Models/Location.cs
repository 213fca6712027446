/*
 * Names a site and its id. siteId defaults to 0 when omitted, and LocationDataStore looks
 * locations up by _siteId.
 */
namespace EvveLin.Models
{
    public class Location
    {
        public int _siteId { get; set; }
        public string _siteName { get; set; }
        public Location(string siteName, int siteId = 0)
        {
            _siteId = siteId;
            _siteName = siteName;
        }
    }
}
