/*
 * Message shapes for asking a service to start or stop a file-system watch, and for its replies.
 * An add request names a path and its reply carries an event name. A kill request names an event,
 * so the name returned by an add is what identifies the watch afterwards. CreateUniqueName builds
 * such names under a fixed prefix.
 */
using System;
using System.IO;

namespace LANLALOR.CDM.Models.RPC.FileWatcher
{
    public class RequestAddWatch
    {
        public string Path { get; set; }
    }

    public class RequestKillWatch
    {
        public string EventName { get; set; }
    }

    public class ResponseAddWatch
    {
        /// <summary>
        /// Error defaults to null, so a successful reply can be built from the flag and the event
        /// name alone.
        /// </summary>
        public ResponseAddWatch(bool success, string eventName, string error = null)
        {
            this.Error = error;
            this.Success = success;
            this.EventName = eventName;
        }
        public bool Success { get; set; }

        public string Error { get; set; }

        public string EventName { get; set; }
    }

    public class ResponseKillWatch
    {
        public ResponseKillWatch(bool success, string error = null)
        {
            this.Error = error;
            this.Success = success;
        }
        public bool Success { get; set; }

        public string Error { get; set; }
    }

    public static class ActionNames
    {
        public readonly static string Namespace = "Global\\TelmeMex.CDM.FileWatcher";

        /// <summary>
        /// Adds a new GUID to the namespace, for example "Global\\TelmeMex.CDM.FileWatcher_"
        /// followed by 36 characters, so names made by separate calls never collide.
        /// </summary>
        public static string CreateUniqueName()
        {
            return ActionNames.Namespace + "_" + Guid.NewGuid().ToString();
        }

    }
}
