/*
 * Keeps app-wide state in static properties: the business list and the selected business,
 * branding, token, guid, member and record id. Each stays null, or 0 for recordId, until it is
 * set.
 */
using System;
using System.Collections.Generic;

namespace EvveLin.Models
{
    internal class StaticData
    {
        public static List<Business> businesses { get; set; }
        public static Business selectedBusiness { get; set; }
        public static Object branding { get; set; }
        public static string token { get; set; }
        public static string guid { get; set; }
        public static Member member { get; set; }
        public static int recordId { get; set; }
    }
}
