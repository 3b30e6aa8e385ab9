namespace AldeNix.Mixpanel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.Content;

    /// <summary>
    /// Class to hold the info of a Mixpanel event
    /// </summary>
    public class MixpanelEvent
    {
        /// <summary>
        /// Constructs a new Mixpanel Event
        /// </summary>
        /// <param name="name">The name of the event</param>
        public MixpanelEvent(String name = "Unset")
        {
            Name = name;
            Properties = (MixpanelService.DefaultProperties != null ? 
                        MixpanelService.DefaultProperties.ToDictionary(entry => entry.Key, entry => entry.Value) : 
                        null) 
                            ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// The name of the event
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// The properties of the event
        /// </summary>
        public Dictionary<String, Object> Properties { get; private set; }

        public void AddProperty(string name, Object value)
        {
            Properties.Add(name, value);
        }
    }

    public class MixpanelAppStatusEvent : MixpanelEvent
    {
        public static readonly String OPEN_STATUS = "Open";
        public static readonly String SUSPEND_STATUS = "Suspend";
        public static readonly String RESUME_STATUS = "Resume";

        /// <summary>
        /// Constructs a new Mixpanel Event for App Status
        /// </summary>
        /// <param name="status">The status of the event</param>
        public MixpanelAppStatusEvent(String status) : base("App Status")
        {
            AddProperty("Status", status);
        }
    }

    /// <summary>
    /// Class to store a Mixpanel Page View event
    /// </summary>
    public class MixpanelPageViewEvent : MixpanelEvent
    {
        /// <summary>
        /// Constructs a new Mixpanel Page View Event
        /// </summary>
        /// <param name="pageSection">The section to which the page belongs</param>
        /// <param name="pageName">The name of the page</param>
        public MixpanelPageViewEvent(String pageSection = "", String pageName = "")
            : base ("Page View")
        {
            AddProperty("PageSection", pageSection);
            AddProperty("PageName", pageName);
        }
    }

    public class MixpanelTermsEvent : MixpanelEvent
    {
        public static readonly String TERMS_ACCEPTED = "Yes";
        public static readonly String TERMS_REJECTED = "No";

        /// <summary>
        /// Constructs a new Mixpanel Terms Of Service Event
        /// </summary>
        /// <param name="accepted">Whether the terms were accepted or rejected</param>
        public MixpanelTermsEvent(String accepted = "") : base("Terms Of Service")
        {
            AddProperty("Accepted", accepted);
        }
    }
}
