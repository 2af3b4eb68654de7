// Stand-in for the host (Outlook object model: store, folders, items, explorers), used to run the add-in without Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Outlook
{
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderCalendar = 9 }
    public enum OlItemType { olAppointmentItem = 1 }
    public enum OlUserPropertyType { olText = 1, olNumber = 3, olDateTime = 5 }
    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }
    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1 }
    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlRecurrenceType { olRecursDaily = 0, olRecursWeekly = 1, olRecursMonthly = 2, olRecursMonthNth = 3, olRecursYearly = 5 }
    [Flags]
    public enum OlDaysOfWeek { olSunday = 1, olMonday = 2, olTuesday = 4, olWednesday = 8, olThursday = 16, olFriday = 32, olSaturday = 64 }

    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();
    public delegate void ExplorerEvents_10_BeforeItemCopyEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_BeforeItemCopyEventHandler BeforeItemCopy;
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
    }

    /// <summary>Helpers shared by the stand-in: errors as Outlook raises them, and event raising.</summary>
    internal static class Host
    {
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);

        internal static COMException Error(string message, int hr = E_FAIL) { return new COMException(message, hr); }

        internal static COMException NoOccurrence()
        {
            return Error("You changed one of the recurrences of this item, and this instance no longer exists. Close any open items and try again.");
        }

        /// <summary>Calls each handler on its own; an exception from one goes to stderr, as Outlook ignores it.</summary>
        internal static void Raise<T>(string eventName, T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T h in handlers.GetInvocationList())
            {
                try { call(h); }
                catch (System.Exception e)
                {
                    Console.Error.WriteLine("[Outlook stand-in] handler " + h.Method.DeclaringType?.Name + "." + h.Method.Name
                        + " of event " + eventName + " threw: " + e);
                }
            }
        }

        internal static void Add<T>(ref T field, T value) where T : Delegate
        {
            T seen = field, old;
            do { old = seen; seen = Interlocked.CompareExchange(ref field, (T)Delegate.Combine(old, value), old); } while (seen != old);
        }

        internal static void Remove<T>(ref T field, T value) where T : Delegate
        {
            T seen = field, old;
            do { old = seen; seen = Interlocked.CompareExchange(ref field, (T)Delegate.Remove(old, value), old); } while (seen != old);
        }

        /// <summary>Turns a 1-based index into a list position, or throws as Outlook does.</summary>
        internal static int Index(object index, int count)
        {
            int i;
            try { i = Convert.ToInt32(index, CultureInfo.InvariantCulture); }
            catch (System.Exception) { throw Error("The operation failed. An object could not be found.", MAPI_E_NOT_FOUND); }
            if (i < 1 || i > count) throw Error("Array index out of bounds.");
            return i - 1;
        }
    }

    /// <summary>The host application; each instance owns one in-memory store.</summary>
    public class Application : ApplicationEvents_11_Event
    {
        static readonly List<WeakReference<Application>> stores = new List<WeakReference<Application>>();

        internal readonly object Sync = new object();   // guards every folder, item and explorer list of this store
        internal readonly string StoreId = "0000000038A1BB1005E5101AA1BB08002B2A56C2" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        internal readonly MAPIFolder Root, Calendar, DeletedItems;
        readonly NameSpace session;
        ApplicationEvents_11_QuitEventHandler quit;

        public Application()
        {
            // Each Application here starts a new empty store holding only Calendar and Deleted
            // Items, with one explorer, whereas Outlook's Application works on the profile's
            // existing stores and folders.
            Root = new MAPIFolder(this, null, "Personal Folders");
            Calendar = Root.Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            DeletedItems = Root.Folders.Add("Deleted Items", OlDefaultFolders.olFolderDeletedItems);
            session = new NameSpace(this);
            Explorers = new Explorers(this);
            Inspectors = new Inspectors();
            Explorers.List.Add(new Explorer(this, Calendar));
            lock (stores) stores.Add(new WeakReference<Application>(this));
        }

        /// <summary>Raised whenever a folder's items or folders change or an explorer's CurrentFolder changes.</summary>
        public event EventHandler Changed;

        public string Name { get { return "Outlook"; } }
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase)) throw Host.Error("Could not complete the operation. One or more parameter values are not valid.");
            return session;
        }

        public Explorer ActiveExplorer()
        {
            // Gives the last explorer in the list, not, as in Outlook, the topmost one on the
            // desktop.
            lock (Sync) return Explorers.List.Count == 0 ? null : Explorers.List[Explorers.List.Count - 1];
        }

        /// <summary>
        /// Only raises Quit: explorers stay open and nothing ends, unlike Outlook, which closes its
        /// windows and ends the session.
        /// </summary>
        public void Quit() { Host.Raise("Quit", quit, h => h()); }

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { Host.Add(ref quit, value); }
            remove { Host.Remove(ref quit, value); }
        }

        internal void OnChanged() { Host.Raise("Changed", Changed, h => h(this, EventArgs.Empty)); }

        internal static List<Application> Stores()
        {
            var live = new List<Application>();
            lock (stores)
            {
                stores.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in stores) if (w.TryGetTarget(out Application a)) live.Add(a);
            }
            return live;
        }

        /// <summary>The saved item with this EntryID in any folder of the store, or null.</summary>
        internal AppointmentItem FindItem(string entryId)
        {
            lock (Sync) return Find(Root, entryId);
        }

        static AppointmentItem Find(MAPIFolder folder, string entryId)
        {
            AppointmentItem hit = folder.List.Find(a => a.EntryID == entryId);
            foreach (MAPIFolder sub in folder.Folders.List)
                if (hit == null) hit = Find(sub, entryId);
            return hit;
        }
    }

    public class NameSpace
    {
        readonly Application app;
        internal NameSpace(Application app) { this.app = app; }

        /// <summary>
        /// Logon and Logoff do nothing here; in Outlook, Logon opens the session of the named
        /// profile.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }
        public void Logoff() { }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderCalendar: return app.Calendar;
                case OlDefaultFolders.olFolderDeletedItems: return app.DeletedItems;
                // Only Calendar and Deleted Items are known and any other folder type throws here,
                // while Outlook also gives Inbox, Contacts, Tasks and its other default folders.
                default: throw Host.Error("The operation failed. An object could not be found.", Host.MAPI_E_NOT_FOUND);
            }
        }
    }

    public class MAPIFolder
    {
        internal readonly Application App;
        internal readonly List<AppointmentItem> List = new List<AppointmentItem>();   // in the order put in; guarded by App.Sync
        readonly MAPIFolder parent;

        internal MAPIFolder(Application app, MAPIFolder parent, string name)
        {
            App = app;
            this.parent = parent;
            Name = name;
            Folders = new Folders(this);
            Items = new Items(this, null);
        }

        public string Name { get; }
        public object Parent { get { return parent; } }
        public string StoreID { get { return App.StoreId; } }
        public Folders Folders { get; }
        public Items Items { get; }

        internal bool IsDeletedItems { get { return this == App.DeletedItems; } }
    }

    public class Folders : IEnumerable
    {
        readonly MAPIFolder owner;
        internal readonly List<MAPIFolder> List = new List<MAPIFolder>();   // guarded by App.Sync

        internal Folders(MAPIFolder owner) { this.owner = owner; }

        public int Count { get { lock (owner.App.Sync) return List.Count; } }

        public MAPIFolder this[object index]
        {
            get
            {
                lock (owner.App.Sync)
                {
                    if (!(index is string name)) return List[Host.Index(index, List.Count)];
                    MAPIFolder f = ByName(name);
                    if (f == null) throw Host.Error("The operation failed. An object could not be found.", Host.MAPI_E_NOT_FOUND);
                    return f;
                }
            }
        }

        /// <summary>
        /// Type is ignored here; in Outlook it sets the kind of item the new folder holds.
        /// </summary>
        public MAPIFolder Add(string Name, object Type)
        {
            if (string.IsNullOrEmpty(Name)) throw Host.Error("Cannot create the folder.");
            MAPIFolder f;
            lock (owner.App.Sync)
            {
                if (ByName(Name) != null) throw Host.Error("Cannot create the folder. A folder with this name already exists.");
                f = new MAPIFolder(owner.App, owner, Name);
                List.Add(f);
            }
            owner.App.OnChanged();
            return f;
        }

        public IEnumerator GetEnumerator()
        {
            lock (owner.App.Sync) return new List<MAPIFolder>(List).GetEnumerator();
        }

        MAPIFolder ByName(string name) { return List.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    /// <summary>A folder's items, or (from Restrict) a fixed view of some of them.</summary>
    public class Items : IEnumerable
    {
        readonly MAPIFolder folder;
        readonly List<AppointmentItem> view;   // null for the folder's own collection
        int cursor;

        internal Items(MAPIFolder folder, List<AppointmentItem> view) { this.folder = folder; this.view = view; }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        List<AppointmentItem> Source { get { return view ?? folder.List; } }

        public int Count { get { lock (folder.App.Sync) return Source.Count; } }

        public object this[object index] { get { lock (folder.App.Sync) return Source[Host.Index(index, Source.Count)]; } }

        public object Add(object Type)
        {
            // Only appointments can be made, while Outlook's Items.Add also makes mail, contact,
            // task and other items.
            if (Type != null && !(Type is System.Reflection.Missing) && Convert.ToInt32(Type) != (int)OlItemType.olAppointmentItem)
                throw Host.Error("Could not complete the operation. One or more parameter values are not valid.");
            return new AppointmentItem(folder);
        }

        public object GetFirst() { lock (folder.App.Sync) { cursor = 0; return At(cursor); } }
        public object GetNext() { lock (folder.App.Sync) { cursor++; return At(cursor); } }
        public object GetLast() { lock (folder.App.Sync) { cursor = Source.Count - 1; return At(cursor); } }

        object At(int i) { return i >= 0 && i < Source.Count ? Source[i] : null; }

        /// <summary>Supports "[name] = value" on a user property, compared as numbers, dates or text.</summary>
        public Items Restrict(string Filter)
        {
            // Only one equality on a user property is understood; Outlook's Restrict also filters
            // on built-in properties such as [Start] and accepts <, >, <>, And, Or and Not.
            Match m = Regex.Match(Filter ?? "", @"^\s*\[([^\]]+)\]\s*=\s*(.*?)\s*$");
            if (!m.Success || m.Groups[2].Value.Length == 0) throw Host.Error("Cannot parse condition. Error at \"" + Filter + "\".");
            string name = m.Groups[1].Value, text = m.Groups[2].Value;
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0])
                text = text.Substring(1, text.Length - 2);
            List<AppointmentItem> all;
            lock (folder.App.Sync) all = new List<AppointmentItem>(Source);
            return new Items(folder, all.FindAll(a => Matches(a.UserProperties.Find(name, Type.Missing), text)));
        }

        static bool Matches(UserProperty p, string text)
        {
            object v = p?.Value;
            if (v == null) return false;
            if (v is DateTime d) return DateTime.TryParse(text, out DateTime t) && d == t;
            TypeCode code = Convert.GetTypeCode(v);
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
                return Convert.ToDouble(v, CultureInfo.InvariantCulture) == n;
            return string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator GetEnumerator()
        {
            lock (folder.App.Sync) return new List<AppointmentItem>(Source).GetEnumerator();
        }

        internal void RaiseAdd(object item) { Host.Raise("ItemAdd", ItemAdd, h => h(item)); }
        internal void RaiseChange(object item) { Host.Raise("ItemChange", ItemChange, h => h(item)); }
        internal void RaiseRemove() { Host.Raise("ItemRemove", ItemRemove, h => h()); }
    }

    /// <summary>A main window of the host. Copy, Paste, AddToSelection and ClearSelection are the user's actions.</summary>
    public class Explorer : ExplorerEvents_10_Event
    {
        internal readonly Application App;
        readonly List<object> selection = new List<object>();
        List<AppointmentItem> clipboard = new List<AppointmentItem>();
        MAPIFolder current;
        bool closed;
        ExplorerEvents_10_BeforeItemCopyEventHandler beforeItemCopy;
        ExplorerEvents_10_BeforeItemPasteEventHandler beforeItemPaste;
        ExplorerEvents_10_CloseEventHandler close;

        internal Explorer(Application app, MAPIFolder folder)
        {
            App = app;
            current = folder;
            CommandBars = new Microsoft.Office.Core.CommandBars();
        }

        public Microsoft.Office.Core.CommandBars CommandBars { get; }

        public MAPIFolder CurrentFolder
        {
            get { lock (App.Sync) return current; }
            set
            {
                if (value == null) throw Host.Error("Could not complete the operation. One or more parameter values are not valid.");
                // No BeforeFolderSwitch, FolderSwitch or SelectionChange event is raised here,
                // unlike Outlook; only this stub's Changed event fires.
                lock (App.Sync) { current = value; selection.Clear(); }
                App.OnChanged();
            }
        }

        public Selection Selection { get { lock (App.Sync) return new Selection(selection); } }

        /// <summary>
        /// No SelectionChange event follows, unlike Outlook.
        /// </summary>
        public void AddToSelection(object item) { lock (App.Sync) if (!selection.Contains(item)) selection.Add(item); }
        public void ClearSelection() { lock (App.Sync) selection.Clear(); }

        public void Copy()
        {
            bool cancel = false;
            Host.Raise("BeforeItemCopy", beforeItemCopy, h => h(ref cancel));
            if (cancel) return;
            var copies = new List<AppointmentItem>();
            foreach (object o in Selection)
                if (o is AppointmentItem a) copies.Add(a.CopyTo((MAPIFolder)a.Parent));
            lock (App.Sync) clipboard = copies;
        }

        public void Paste()
        {
            List<AppointmentItem> clip;
            lock (App.Sync) clip = new List<AppointmentItem>(clipboard);
            if (clip.Count == 0) return;
            object content = new Selection(clip);
            MAPIFolder target = CurrentFolder;
            bool cancel = false;
            Host.Raise("BeforeItemPaste", beforeItemPaste, h => h(ref content, target, ref cancel));
            if (cancel) return;
            foreach (AppointmentItem c in clip) c.CopyTo(target).Save();
        }

        public void Close()
        {
            lock (App.Sync)
            {
                if (closed) return;
                closed = true;
                App.Explorers.List.Remove(this);
            }
            Host.Raise("Close", close, h => h());
        }

        event ExplorerEvents_10_BeforeItemCopyEventHandler ExplorerEvents_10_Event.BeforeItemCopy
        {
            add { Host.Add(ref beforeItemCopy, value); }
            remove { Host.Remove(ref beforeItemCopy, value); }
        }

        event ExplorerEvents_10_BeforeItemPasteEventHandler ExplorerEvents_10_Event.BeforeItemPaste
        {
            add { Host.Add(ref beforeItemPaste, value); }
            remove { Host.Remove(ref beforeItemPaste, value); }
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { Host.Add(ref close, value); }
            remove { Host.Remove(ref close, value); }
        }
    }

    public class Explorers : IEnumerable
    {
        readonly Application app;
        internal readonly List<Explorer> List = new List<Explorer>();   // guarded by app.Sync

        internal Explorers(Application app) { this.app = app; }

        public int Count { get { lock (app.Sync) return List.Count; } }
        public Explorer this[object index] { get { lock (app.Sync) return List[Host.Index(index, List.Count)]; } }
        public IEnumerator GetEnumerator() { lock (app.Sync) return new List<Explorer>(List).GetEnumerator(); }
    }

    public class Selection : IEnumerable
    {
        readonly List<object> items;
        internal Selection(IEnumerable<object> items) { this.items = new List<object>(items); }

        public int Count { get { return items.Count; } }
        public object this[object index] { get { return items[Host.Index(index, items.Count)]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Inspector { }

    public class Inspectors : IEnumerable
    {
        internal Inspectors() { }
        /// <summary>
        /// Always zero and empty: no item windows exist here, while Outlook lists each open
        /// inspector.
        /// </summary>
        public int Count { get { return 0; } }
        public IEnumerator GetEnumerator() { return new List<Inspector>().GetEnumerator(); }
    }
}
