/*
 * Shares notification and wait state across the process using static members only, so each class
 * acts as one global record rather than an object to create.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LANLALOR.CDM.Models
{
    public class Balloon
    {
        public static bool show { get; set; }
        public static string title { get; set; }
        public static string message { get; set; }

        public static NotificationTypes notificationType { get; set; }
        public static ToolTipIcon type { get; set; }
        public static Uri link { get; set; }
    }

    public class Error
    {
        public static int retry { get; set; }
        public static bool canRetry { get; set; }
    }

    public class Waiting
    {
        public static DateTime startWaitingDate { get; set; }
        public static bool isInWaiting { get; set; }
        public static string title { get; set; }
        public static string message { get; set; }
    }

    public static class MessageTracker
    {
        /// <summary>
        /// One list shared by every caller, created before first use and initially empty. Each
        /// MessageCounts entry pairs a TrackerId with a count.
        /// </summary>
        public static List<MessageCounts> Notifications = new List<MessageCounts>();
    }

    public class MessageCounts { public int TrackerId { get; set; } public int Count { get; set; } }
}
