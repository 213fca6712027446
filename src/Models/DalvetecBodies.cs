using System;
using Newtonsoft.Json;

namespace EvveLin.Models
{
    public static class DalvetecBodies
    {
        /// <summary>
        /// The email is written as a JSON string, so a quote or backslash in it stays part of it.
        /// </summary>
        public static String GetBusinessBody(string email)
        {
            return " { \"email\": " + JsonConvert.ToString(email) + ",\"client_secret\":\"YOUR_CLIENT_SECRET\" }";
        }
    }
}
