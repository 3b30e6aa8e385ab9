/*
 * Keeps a single in-memory HealthLog, reached through the lazily created property i. The log is
 * loaded from a JSON file in the personal folder, or created empty together with that file on
 * first run. Saving an entry updates the entry list under a lock on the log, then writes the whole
 * log back to the file on a thread-pool thread. The query methods read the log's lists directly,
 * and the list accessors hand out those same list instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalsaNexBusiness.fastJson;
using System.Linq;
using System.Text;
using RalsaNexBusiness.Extensions;

namespace RalsaNexBusiness.CycleTracker
{
	public class HealthLogRepository
	{
		HealthLog log;
	    private static HealthLogRepository instance;

		HealthLogRepository ()
		{
            // On first run an empty file is created and an empty log with both lists is written at
            // once, so later loads read a serialized log rather than an empty file.
            var fileInfo = new FileInfo(Filename);
            if (!fileInfo.Exists)
            {
				fileInfo.Create().Close();
				log = new HealthLog();
                log.Entries = new List<HealthLogEntry>();
                log.Cycles = new List<Cycle>();
            	Save();
            }
            else
            {
                var json = File.ReadAllText(Filename, Encoding.UTF8);
                log = JSON.Instance.ToObject<HealthLog>(json);
            }
		}

		public static String Filename
		{
			get { 
				return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "health_logs.json");
			}
		}

	    public static HealthLogRepository i {
	        get {
	            return instance ?? (instance = new HealthLogRepository());
	        }
            private set { instance = value; }
	    }

	    private void Save()
		{
		    lock (log)
		    {
		        var json = JSON.Instance.ToJSON(log, false);
		        File.WriteAllText(Filename, json);
		    }
		}

	    public void Save(HealthLogEntry entry)
	    {
	        lock (log)
	        {
	            // Remove matches by reference because HealthLogEntry does not override Equals.
	            // Removing and re-adding moves the entry to the end of the list, and an entry with
	            // no data is just deleted.
	            log.Entries.Remove(entry);
	            if(entry.ContainsData())
	                log.Entries.Add(entry);
	        }
            
            // The file write runs in the background, so this method returns before the file is
            // updated.
            ThreadPool.QueueUserWorkItem(o => Save());
	    }

	    public List<HealthLogEntry> EntryList()
		{
			return log.Entries;
		}

		public HealthLog GetLog()
		{
			return log;
		}

        public List<Cycle> CycleList()
        {
            return log.Cycles;
        }

	    public List<Cycle> CyclesBetween(DateTime start, DateTime end)
	    {
            // Keeps cycles that overlap the range: they started by end and are either still open
            // (StopTime 0) or stopped no earlier than start. For example, a range of 10–20 Jan
            // keeps a 5–12 Jan cycle but drops a 1–8 Jan one.
            return log.Cycles.FindAll(c => c.StartTime <= end.ToJavaTimeInMillis() && (c.StopTime == 0 || !( c.StopTime < start.ToJavaTimeInMillis())));
	    }

        public HealthLogEntry FindEntryWithTime(long time)
        {
            return log.Entries.Find(x => x.Time == time);
        }

        public bool HasLogForTime(long time)
        {
            return log.Entries.Any(x => x.Time == time);
        }

        public Cycle GetLastCycle()
        {
            return log.Cycles.OrderBy(x=>x.StartTime).LastOrDefault();
        }

        public long GetLastStartTime()
        {
            return log.Cycles.Count==0?0:log.Cycles.Max(x => x.StartTime);
        }

        public long GetLastStopTime()
        {
            // The maximum is taken independently of GetLastStartTime, so it may come from a
            // different cycle; 0 is returned when there are no cycles.
            return log.Cycles.Count == 0 ? 0 : log.Cycles.Max(x => x.StopTime);
        }
    }
}
