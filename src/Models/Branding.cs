/*
 * Holds styling values in static properties, so one set is shared by the whole app; each starts
 * null until assigned, and widths and colours are kept as plain strings.
 */
using System;

namespace EvveLin.Models
{
    public static class Branding
    {
        public static string logo_url { get; set; }
        public static String logo_width { get; set; }
        public static String background_color { get; set; }
        public static String header_font_color { get; set; }

        public static String body_font_color { get; set; }
        public static String button_background_color { get; set; }
        public static String button_font_color { get; set; }
    }
}
