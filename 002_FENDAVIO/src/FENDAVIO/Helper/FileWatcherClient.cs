using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.RPC.FileWatcher;
using Newtonsoft.Json.Linq;

namespace FENDAVIO.Helper
{
    /// <summary>
    /// Client of the CDMFileWatcher service: asks it to watch each mapped drive (AddWatch) and
    /// waits on the named events it answers with; a signal calls back after delayMs, so a burst
    /// of new files gives one refresh.
    /// </summary>
    public class FileWatcherClient
    {
        private readonly List<string> eventNames = new List<string>();
        private Thread waiter;

        public string LastError { get; private set; }

        /// <summary>The service's pipe: its namespace without the kernel-object prefix.</summary>
        internal static string PipeName => ActionNames.Namespace.Substring(ActionNames.Namespace.IndexOf('\\') + 1);

        internal static Response Send(LANLALOR.CDM.Models.RPC.FileWatcher.RequestType type, object body, int timeoutMs = 2000) =>
            CDMRPC.JSONActionTrigger.Exchange(PipeName, new Request { Id = Guid.NewGuid().ToString(), RequestType = type, RequestBody = JObject.FromObject(body) }, new Response(), timeoutMs);

        public bool Start(Action onFileCreated, int delayMs)
        {
            Stop();
            try
            {
                foreach (var mdg in MappingDataList.AllMappings.Where(m => m.successfullyMapped))
                {
                    var reply = Send(LANLALOR.CDM.Models.RPC.FileWatcher.RequestType.AddWatch, new RequestAddWatch { Path = mdg.driveLetter + @":\" })
                        .ResponseBody?.ToObject<ResponseAddWatch>();
                    if (reply?.Success != true)
                    {
                        LastError = reply?.Error ?? "No reply";
                        return false;
                    }
                    eventNames.Add(reply.EventName);
                }
                var events = eventNames.Select(n => (WaitHandle)EventWaitHandle.OpenExisting(n)).ToArray();
                if (events.Length == 0) return true;
                waiter = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            WaitHandle.WaitAny(events);
                            Thread.Sleep(delayMs);
                            onFileCreated();
                        }
                    }
                    catch (ThreadAbortException) { }
                }) { IsBackground = true };
                waiter.Start();
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>Ends the watches of an earlier Start (KillWatch).</summary>
        public void Stop()
        {
            waiter?.Abort();
            waiter = null;
            foreach (var name in eventNames)
            {
                try { Send(LANLALOR.CDM.Models.RPC.FileWatcher.RequestType.KillWatch, new RequestKillWatch { EventName = name }); }
                catch (Exception) { }
            }
            eventNames.Clear();
        }
    }
}
