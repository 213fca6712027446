/*
 * Describes a member by id and name, with one SitePermissions entry per site listing which
 * features the member may use there.
 */
using System.Collections.Generic;

namespace EvveLin.Models
{
    public class Member
    {
        public string MemberId { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public List<SitePermissions> SitePermissions { get; set; }

        /// <summary>
        /// The permissions list is kept by reference, not copied.
        /// </summary>
        public Member(string memberId, string firstName, string surname, List<SitePermissions> sitePermissions)
        {
            this.MemberId = memberId;
            this.FirstName = firstName;
            this.Surname = surname;
            this.SitePermissions = sitePermissions;
        }
    }

    /// <summary>
    /// Each flag is an independent bool; the model itself does not tie one flag to another.
    /// </summary>
    public class SitePermissions
    {
        public int SiteId { get; set; }
        public bool hasAccess { get; set; }
        public bool hasTasks { get; set; }
        public bool hasManageTasks { get; set; }
        public bool isSiteTasksForEveryone { get; set; }
    }
}
