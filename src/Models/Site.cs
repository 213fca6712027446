/*
 * Pairs a site id with its name; SiteDataStore keys sites by siteId.
 */
namespace EvveLin.Models
{
    public class Site
    {
        public int siteId { get; set; }
        public string siteName { get; set; }

        public Site(int siteId, string siteName)
        {
            this.siteId = siteId;
            this.siteName = siteName;
        }
    }
}
