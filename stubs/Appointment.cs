// Stand-in for the host (Outlook appointments, user properties, recipients, recurrence), used to run the add-in without Outlook.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Outlook
{
    public class AppointmentItem : ItemEvents_10_Event
    {
        internal readonly AppointmentItem Series;   // set for an occurrence of a recurring series
        internal readonly DateTime OriginalDate;    // an occurrence's original start
        readonly object patternLock = new object();
        MAPIFolder folder;                          // the folder it is (or will be, once saved) in
        RecurrencePattern pattern;
        DateTime start;
        int duration = 30;
        bool allDay, removed;
        string entryId = "";
        DateTime created = new DateTime(4501, 1, 1);
        ItemEvents_10_WriteEventHandler write;
        /// <summary>
        /// The Open and Send handlers are only stored and nothing in this class raises them, unlike
        /// Outlook, which raises Open when the item is shown in an inspector and Send when it is
        /// sent.
        /// </summary>
        ItemEvents_10_OpenEventHandler open;
        ItemEvents_10_SendEventHandler send;
        ItemEvents_10_BeforeDeleteEventHandler beforeDelete;

        internal AppointmentItem(MAPIFolder folder)
        {
            this.folder = folder;
            DateTime now = DateTime.Now;
            start = now.Date.AddMinutes(((int)now.TimeOfDay.TotalMinutes / 30 + 1) * 30);   // the next half hour
            UserProperties = new UserProperties();
            Recipients = new Recipients(this);
        }

        internal AppointmentItem(AppointmentItem series, DateTime originalStart, int minutes) : this(series.folder)
        {
            Series = series;
            OriginalDate = originalStart;
            series.CopyFieldsTo(this);
            start = originalStart;
            duration = minutes;
        }

        public string Subject { get; set; } = "";
        public string Body { get; set; } = "";
        public string Location { get; set; } = "";
        public string Categories { get; set; } = "";
        public string RequiredAttendees { get; set; } = "";
        public bool ResponseRequested { get; set; } = true;
        public bool ReminderSet { get; set; } = true;
        public bool IsOnlineMeeting { get; set; }
        public int ReminderMinutesBeforeStart { get; set; } = 15;
        public OlSensitivity Sensitivity { get; set; } = OlSensitivity.olNormal;
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public OlMeetingStatus MeetingStatus { get; set; } = OlMeetingStatus.olNonMeeting;
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;

        public DateTime Start
        {
            get { return start; }
            set { start = value; pattern?.FollowItem(); }
        }

        public DateTime End
        {
            get { return start.AddMinutes(duration); }
            set { Duration = (int)Math.Round((value - start).TotalMinutes); }
        }

        public int Duration
        {
            get { return duration; }
            set
            {
                if (value < 0) throw Host.Error("The end date you entered occurs before the start date.");
                duration = value;
                pattern?.FollowItem();
            }
        }

        public bool AllDayEvent
        {
            get { return allDay; }
            set
            {
                allDay = value;
                if (value) { start = start.Date; Duration = 1440; }
            }
        }

        /// <summary>
        /// Settable in this stub, unlike Outlook, where Organizer is read-only.
        /// </summary>
        public string Organizer { get; set; } = "";
        public string EntryID { get { return Series != null ? Series.EntryID : entryId; } }
        public DateTime CreationTime { get { return Series != null ? Series.CreationTime : created; } }
        public object Parent { get { return Series != null ? Series.Parent : folder; } }
        public bool IsRecurring { get { return Series != null || pattern != null; } }
        public UserProperties UserProperties { get; }
        public Recipients Recipients { get; }

        public RecurrencePattern GetRecurrencePattern()
        {
            if (Series != null) return Series.GetRecurrencePattern();
            lock (patternLock)
            {
                if (pattern == null) pattern = new RecurrencePattern(this);
                return pattern;
            }
        }

        public void Save()
        {
            if (removed) throw Host.Error("The item has been moved or deleted.");
            bool cancel = false;
            Host.Raise("Write", write, h => h(ref cancel));
            if (cancel) return;
            if (Series != null)
            {
                Series.pattern.RecordChanged(this);
                Series.NotifyChanged();
                return;
            }
            MAPIFolder f;
            bool first;
            lock (folder.App.Sync)
            {
                f = folder;
                first = entryId.Length == 0;
                if (first)
                {
                    entryId = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    created = DateTime.Now;
                    f.List.Add(this);
                }
            }
            if (first) f.Items.RaiseAdd(this); else f.Items.RaiseChange(this);
            f.App.OnChanged();
        }

        public void Close(OlInspectorClose SaveMode)
        {
            // Only olSave has an effect here: olPromptForSave asks nothing, unlike Outlook, which
            // prompts the user whether to save.
            if (SaveMode == OlInspectorClose.olSave) Save();
        }

        public void Delete()
        {
            if (Series == null && entryId.Length == 0) return;   // never saved: nothing to delete
            if (removed) throw Host.Error("The item has been moved or deleted.");
            bool cancel = false;
            Host.Raise("BeforeDelete", beforeDelete, h => h(this, ref cancel));
            if (cancel) return;
            if (Series != null)
            {
                Series.pattern.RecordDeleted(OriginalDate);
                Series.NotifyChanged();
            }
            else if (folder.IsDeletedItems) RemoveForGood();
            else MoveToDeletedItems();
        }

        /// <summary>Takes the item out of its folder for good; the folder raises ItemRemove.</summary>
        internal void RemoveForGood()
        {
            MAPIFolder from = folder;
            lock (from.App.Sync)
            {
                if (removed || !from.List.Remove(this)) return;
                removed = true;
            }
            from.Items.RaiseRemove();
            from.App.OnChanged();
        }

        /// <summary>Moves the item to its store's Deleted Items as the newest there.</summary>
        internal void MoveToDeletedItems()
        {
            MAPIFolder from, to;
            lock (folder.App.Sync)
            {
                from = folder;
                to = from.App.DeletedItems;
                if (removed || !from.List.Remove(this)) return;
                to.List.Add(this);
                folder = to;
            }
            to.Items.RaiseAdd(this);
            from.Items.RaiseRemove();
            from.App.OnChanged();
        }

        /// <summary>An unsaved copy of this item (fields, user properties, recurrence settings) for the given folder.</summary>
        internal AppointmentItem CopyTo(MAPIFolder target)
        {
            var copy = new AppointmentItem(target);
            CopyFieldsTo(copy);
            copy.start = start;
            copy.duration = duration;
            if (Series == null && pattern != null) copy.pattern = pattern.CloneFor(copy);
            return copy;
        }

        void CopyFieldsTo(AppointmentItem c)
        {
            c.Subject = Subject; c.Body = Body; c.Location = Location; c.Categories = Categories;
            c.RequiredAttendees = RequiredAttendees; c.ResponseRequested = ResponseRequested;
            c.ReminderSet = ReminderSet; c.ReminderMinutesBeforeStart = ReminderMinutesBeforeStart;
            c.IsOnlineMeeting = IsOnlineMeeting; c.allDay = allDay; c.Sensitivity = Sensitivity;
            c.Importance = Importance; c.MeetingStatus = MeetingStatus; c.BusyStatus = BusyStatus;
            UserProperties.CopyTo(c.UserProperties);
            c.Recipients.Names = Recipients.Names;
        }

        /// <summary>Raises ItemChange for this series on its folder, if it is saved in one.</summary>
        void NotifyChanged()
        {
            MAPIFolder f;
            lock (folder.App.Sync)
            {
                if (removed || entryId.Length == 0) return;
                f = folder;
            }
            f.Items.RaiseChange(this);
            f.App.OnChanged();
        }

        /// <summary>Takes over the pattern's time of day, duration and start date.</summary>
        internal void FollowPattern(DateTime startDate, TimeSpan timeOfDay, int minutes)
        {
            start = startDate.Date + timeOfDay;
            duration = minutes;
        }

        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write
        {
            add { Host.Add(ref write, value); }
            remove { Host.Remove(ref write, value); }
        }

        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open
        {
            add { Host.Add(ref open, value); }
            remove { Host.Remove(ref open, value); }
        }

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { Host.Add(ref send, value); }
            remove { Host.Remove(ref send, value); }
        }

        event ItemEvents_10_BeforeDeleteEventHandler ItemEvents_10_Event.BeforeDelete
        {
            add { Host.Add(ref beforeDelete, value); }
            remove { Host.Remove(ref beforeDelete, value); }
        }
    }

    public class UserProperties
    {
        readonly List<UserProperty> list = new List<UserProperty>();

        public int Count { get { lock (list) return list.Count; } }

        /// <summary>By name (null when there is none) or by 1-based position.</summary>
        public UserProperty this[object index]
        {
            get
            {
                lock (list) return index is string name ? ByName(name) : list[Host.Index(index, list.Count)];
            }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            lock (list)
            {
                UserProperty p = ByName(Name);
                if (p == null) list.Add(p = new UserProperty(Name, Type));
                return p;
            }
        }

        public UserProperty Find(string Name, object Custom) { lock (list) return ByName(Name); }

        internal void CopyTo(UserProperties target)
        {
            List<UserProperty> mine;
            lock (list) mine = new List<UserProperty>(list);
            foreach (UserProperty p in mine) target.Add(p.Name, p.Type, null, null).Value = p.Value;
        }

        UserProperty ByName(string name) { return list.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    public class UserProperty
    {
        internal UserProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
            Value = type == OlUserPropertyType.olNumber ? 0 : type == OlUserPropertyType.olDateTime ? (object)new DateTime(4501, 1, 1) : "";
        }

        public string Name { get; }
        public OlUserPropertyType Type { get; }
        public object Value { get; set; }
    }

    public class Recipients
    {
        readonly AppointmentItem item;
        internal IList<string> Names = new string[0];   // replaced whole, never changed in place

        internal Recipients(AppointmentItem item) { this.item = item; }

        public int Count { get { return Names.Count; } }

        /// <summary>Takes the item's RequiredAttendees, separated by ';', as the recipients.</summary>
        public bool ResolveAll()
        {
            Names = (item.RequiredAttendees ?? "").Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            // Always true in this stub, unlike Outlook, where ResolveAll gives false when any
            // recipient can't be resolved against the address book.
            return true;
        }
    }
}
