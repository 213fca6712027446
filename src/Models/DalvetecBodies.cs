using System;

namespace EvveLin.Models
{
    public static class DalvetecBodies
    {
        /// <summary>
        /// The email is concatenated without escaping, so a quote in it would break the JSON.
        /// </summary>
        public static String GetBusinessBody(string email)
        {
            return " { \"email\": \"" + email + "\",\"client_secret\":\"YOUR_CLIENT_SECRET\" }";
        }
    }
}
