namespace FENDAVIO {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Error dialog settings
    /// </summary>
    public class Error {
        //Retry Counter
        public static int retry { get; set; }
        //Flag to determine if the retry button should be shown
        public static bool canRetry { get; set; }
    }


    /// <summary>
    /// Static state for the waiting dialog; startWaitingDate is only meaningful while isInWaiting
    /// is true.
    /// </summary>
    public class Waiting {
        public static DateTime startWaitingDate { get; set; }
        public static bool isInWaiting { get; set; }
        public static string title { get; set; }
        public static string message { get; set; }
    }


    /// <summary>
    /// One shared list for the whole process. It is a plain List, so callers on different threads
    /// must not change it at the same time.
    /// </summary>
    public static class MessageTracker {
        public static List<MessageCounts> Notifications = new List<MessageCounts>(); 
    }
    /// <summary>
    /// Pairs a tracker id with how many times that notification has been counted.
    /// </summary>
    public class MessageCounts {
        public int TrackerId { get; set; }
        public int Count { get; set; }
    }

}
