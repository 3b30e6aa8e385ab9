/*
 * Keeps every Reminder in memory in one lazily built instance reached through i, loaded from and
 * written to the JSON file named by the static Filename. Filename must be set before the first
 * access to i, because the private constructor reads it. A missing file is created holding an
 * empty list. Content that does not parse is reported through ErrorBroadcaster and replaced by an
 * empty list in memory. Put writes to disk at once, while Delete only changes memory until Save
 * runs.
 */
using System;
using RalsaNexBusiness.Persistence;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.fastJson;
using System.IO;
using System.Text;

namespace RalsaNexBusiness.Repositories {
    public class ReminderRepository
    {
    	private static ReminderRepository instance;
    	
    	private List<Reminder> reminders = new List<Reminder>();
    	
    	public static string Filename { get; set; }
    	
    	public static ReminderRepository i {
    		// The first read builds the instance and later reads reuse it.
    		get { return instance = instance ?? new ReminderRepository();}
    		private set { instance = value; }
    	}
    	
    	private ReminderRepository()
    	{
    		var file = new FileInfo(Filename);
    		
    		if(!file.Exists)
    		{
    			using (var theFile = file.Create()) 
    			{
    				theFile.Close();
    			}
    			var emptyReminderList = new List<Reminder>();
    			var emptyReminderSet = new ReminderListDTO();
    			emptyReminderSet.reminders = emptyReminderList;
    			File.WriteAllText(Filename, JSON.Instance.ToJSON(emptyReminderSet, false));
    		}
    		var fileContents = File.ReadAllText(Filename, Encoding.UTF8);
    		try 
    		{
    			var reminderSet = JSON.Instance.ToObject<ReminderListDTO>(fileContents);
    			reminders = reminderSet.reminders;
    		} 
    		catch(Exception e) 
    		{
    			// The raw file text is passed along with the exception so the bad content can be
    			// seen.
    			ErrorBroadcaster.NotifyError(e, new List<String>{"json", fileContents});
    			reminders = new List<Reminder>();
    		}
    	}
    	
        public Reminder Retrieve(string id)
        {
        	// When no reminder has this id, a new Reminder is returned but not stored; it is kept
        	// only once it goes through Put.
        	return GetReminderWithId(id) ?? new Reminder(id);
        }
        
        public Reminder GetReminderWithId(string id)
        {
        	return reminders.FirstOrDefault(x => x.Id.Equals(id));
        }
        
        public void Save()
        {
        	var reminderHolder = new ReminderListDTO();
            reminderHolder.reminders = reminders;
            var jsonString = JSON.Instance.ToJSON(reminderHolder, false);
			File.WriteAllText(Filename, jsonString);
        }
    
        public void Put(Reminder reminder)
        {
        	// Removing before adding keeps one entry per equal reminder, as judged by Reminder's
        	// Equals, and moves it to the end of the list.
        	reminders.Remove(reminder);
        	reminders.Add(reminder);
        	Save();
        }
        
        public void Delete(Reminder reminder)
        {
        	reminders.Remove(reminder);
        }
        
        public List<Reminder> List()
        {
        	// Returns the live list, so changes made by callers are included in the next Save.
        	return reminders;
        }
    }
}
