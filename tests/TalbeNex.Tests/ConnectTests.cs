/*
 * Runs the add-in end to end against seeded PostgreSQL rows and checks both the Outlook folders
 * and the server rows. Each test starts a Host, then clicks its buttons, runs timer ticks, or
 * edits, adds, deletes and pastes items. Seed gives ana her own calendar plus rui's and eva's,
 * with folder names that carry the login and her permission. Restore builds and fills those
 * folders, and the item handlers carry ana's edits back to the server at once. Items are found by
 * their calid user property, which holds the server id. Refusals and errors are checked through
 * the message texts in Boxes.Seen.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalbeNex.Tests
{
    /// <summary>
    /// The add-in's jobs, each run from the example's start on the stand-in Outlook: buttons
    /// through Execute(), the user's edits through the stand-in's items.
    /// </summary>
    public class ConnectTests
    {
        /// <summary>
        /// Each folder name is Calendar_iPC, the calendar's login and the permission ana has in it,
        /// matching the webcal_asst rows below.
        /// </summary>
        const string Own = "Calendar_iPC ana WALL", Rui = "Calendar_iPC rui WOWN", Eva = "Calendar_iPC eva READ";

        /// <summary>ana's own calendar, rui's (ana may change what she created) and eva's (read only).</summary>
        static void Seed()
        {
            Db.Reset();
            Db.Settings("ana");
            // Only ana and rui get names; Restore shows them as organiser and attendee, as Ana
            // Silva and Rui Costa.
            Db.Exec("insert into webcal_user (cal_login, cal_firstname, cal_lastname) values ('ana', 'Ana', 'Silva'), ('rui', 'Rui', 'Costa')");
            // ana is rui's assistant with WOWN and eva's with READ, which gives her the two
            // calendars besides her own.
            Db.Exec("insert into webcal_asst (cal_boss, cal_assistant, cal_permission) values ('rui', 'ana', 'WOWN'), ('eva', 'ana', 'READ')");
        }

        /// <summary>A server entry in owner's calendar, modified now.</summary>
        static int Entry(string owner, string name, int date, int time, int duration, string creator = null)
        {
            // The modification stamp is the server's local time as yyyymmdd and HHmmss integers.
            // Priority 2 and access P are what the first-restore test overrides to 3 and R. The
            // creator defaults to the owner, and one test passes ana to place her entry in rui's
            // calendar.
            int id = (int)Db.Scalar("insert into webcal_entry (cal_create_by, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_priority, cal_type, cal_access, cal_name, cal_description) values (@p0, @p1, @p2, to_char(localtimestamp, 'YYYYMMDD')::int, to_char(localtimestamp, 'HH24MISS')::int, @p3, 2, 'E', 'P', @p4, 'desc') returning cal_id", creator ?? owner, date, time, duration, name);
            // Status O marks the owner's link; the tests treat an entry whose link rows are all
            // deleted as gone from the server.
            Db.Exec("insert into webcal_entry_user (cal_id, cal_login, cal_status) values (@p0, @p1, 'O')", id, owner);
            return id;
        }

        static void Repeats(int id, string type, int end, int frequency, string days)
        {
            // cal_days holds seven y/n flags from Sunday, as nynynnn for Monday and Wednesday;
            // series without an end are given cal_end 0.
            Db.Exec("insert into webcal_entry_repeats (cal_id, cal_type, cal_end, cal_frequency, cal_days) values (@p0, @p1, @p2, @p3, @p4)", id, type, end, frequency, days);
        }

        /// <summary>Marks the entry as modified two seconds from now, after the last sync's stamp.</summary>
        static void Touch(int id)
        {
            // Date and time are taken from the same shifted timestamp, so a shift past midnight
            // moves the date as well.
            Db.Exec("update webcal_entry set cal_mod_date = to_char(localtimestamp + interval '2 seconds', 'YYYYMMDD')::int, cal_mod_time = to_char(localtimestamp + interval '2 seconds', 'HH24MISS')::int where cal_id = @p0", id);
        }

        static Outlook.AppointmentItem Item(Outlook.MAPIFolder folder, int calid)
        {
            // Restrict filters on the calid user property. A match count other than one, whether
            // none or duplicates, gives null, so NotNull checks also rule out a doubled item. COM
            // collections count from 1, hence found[1].
            Outlook.Items found = folder.Items.Restrict("[calid] = " + calid);
            return found.Count == 1 ? (Outlook.AppointmentItem)found[1] : null;
        }

        static Outlook.AppointmentItem Add(Outlook.MAPIFolder folder, string subject)
        {
            // Saving a new item raises the add-in's add handler in folders it watches. The server
            // row is later found by this fixed start, 20 January 2027 at 14:00, as 20270120 and
            // 140000.
            Outlook.AppointmentItem a = (Outlook.AppointmentItem)folder.Items.Add(Outlook.OlItemType.olAppointmentItem);
            a.Subject = subject;
            a.Start = new DateTime(2027, 1, 20, 14, 0, 0);
            a.Save();
            return a;
        }

        /// <summary>
        /// count(*) comes back as a bigint and cal_id as an int, so the scalar is converted rather
        /// than cast.
        /// </summary>
        static int Count(string sql, params object[] args) { return Convert.ToInt32(Db.Scalar(sql, args)); }

        [Fact]
        public void StartShowsTheThreeButtonsOnTheExplorer()
        {
            Seed();
            using (Host h = new Host())
            {
                // Starting the host is enough for all three buttons to show.
                foreach (string caption in new[] { "Settings", "Calendars", "Restore" })
                    Assert.True(h.Button(caption).Visible);
            }
        }

        [Fact]
        public void FirstRestoreBuildsEachFolderAndFillsItFromTheServer()
        {
            Seed();
            int meeting = Entry("ana", "Meeting", 20270104, 93000, 60);
            // Priority 3 and access R are checked below as high importance and private.
            Db.Exec("update webcal_entry set cal_priority = 3, cal_access = 'R' where cal_id = @p0", meeting);
            // rui joins with status A, which makes the entry a meeting with him as attendee and
            // puts it in his folder too.
            Db.Exec("insert into webcal_entry_user (cal_id, cal_login, cal_status) values (@p0, 'rui', 'A')", meeting);
            // Site-extras rows: the location text, and a reminder with cal_remind 1 and its
            // minutes, 15, in cal_data.
            Db.Exec("insert into webcal_site_extras (cal_id, cal_name, cal_type, cal_date, cal_remind, cal_data) values (@p0, 'Location', 0, 0, 0, 'Room 1'), (@p0, 'Reminder', 0, 0, 1, '15')", meeting);
            // Category 7 is set on ana's link, not on the entry, and comes back as the name Work.
            Db.Exec("insert into webcal_categories (cat_id, cat_owner, cat_name) values (7, 'ana', 'Work')");
            Db.Exec("update webcal_entry_user set cal_category = 7 where cal_id = @p0 and cal_login = 'ana'", meeting);
            // Time -1 marks an all-day entry, here 1440 minutes long.
            int allDay = Entry("ana", "Holiday", 20270105, -1, 1440);
            int weekly = Entry("ana", "Weekly", 20270104, 90000, 30);
            // Monday and Wednesday until 31 January, with 6 January removed by the exception row
            // below.
            Repeats(weekly, "weekly", 20270131, 1, "nynynnn");
            Db.Exec("insert into webcal_entry_repeats_not (cal_id, cal_date) values (@p0, 20270106)", weekly);
            // 8 February 2027 is the second Monday of its month, so the series recurs on second
            // Mondays, such as 8 March, checked below.
            int byDay = Entry("ana", "Second Monday", 20270208, 80000, 30);
            Repeats(byDay, "monthlyByDay", 0, 1, "nnnnnnn");
            int daily = Entry("ana", "Daily", 20270104, 70000, 15);
            Repeats(daily, "daily", 20270108, 1, "nnnnnnn");
            int yearly = Entry("ana", "Yearly", 20270104, 70000, 15);
            Repeats(yearly, "yearly", 0, 1, "nnnnnnn");
            // Entries of rui and eva with no link to ana.
            Entry("rui", "Rui's", 20270107, 100000, 30);
            Entry("eva", "Eva's", 20270107, 110000, 30);

            using (Host h = new Host())
            {
                h.Button("Restore").Execute();

                // Six items in ana's folder: the meeting, the all-day entry and the four series.
                // Each series is one item, not one per occurrence.
                Assert.Equal(6, h.Folder(Own).Items.Count);
                Assert.Equal(2, h.Folder(Rui).Items.Count); // his own and the meeting he takes part in
                Assert.Equal(1, h.Folder(Eva).Items.Count);
                // After a restore the explorer shows ana's own calendar, and a sync row is written
                // for her.
                Assert.Equal(Own, h.Explorer.CurrentFolder.Name);
                Assert.Equal(1, Count("select count(*) from webcal_sincro where cal_login = 'ana'"));

                Outlook.AppointmentItem m = Item(h.Folder(Own), meeting);
                Assert.Equal(new DateTime(2027, 1, 4, 9, 30, 0), m.Start);
                Assert.Equal(60, m.Duration);
                Assert.Equal("Room 1", m.Location);
                Assert.True(m.ReminderSet);
                Assert.Equal(15, m.ReminderMinutesBeforeStart);
                Assert.Equal("Work", m.Categories);
                Assert.Equal(Outlook.OlImportance.olImportanceHigh, m.Importance);
                Assert.Equal(Outlook.OlSensitivity.olPrivate, m.Sensitivity);
                Assert.Equal(Outlook.OlMeetingStatus.olMeeting, m.MeetingStatus);
                Assert.Contains("Rui Costa", m.RequiredAttendees);
                Assert.Equal("Ana Silva", m.Organizer);
                Assert.True(Item(h.Folder(Own), allDay).AllDayEvent);

                Outlook.RecurrencePattern w = Item(h.Folder(Own), weekly).GetRecurrencePattern();
                Assert.Equal(Outlook.OlDaysOfWeek.olMonday | Outlook.OlDaysOfWeek.olWednesday, w.DayOfWeekMask);
                // 13 January is a Wednesday of the series. 6 January is the exception and 1
                // February falls after the end, so both of those lookups throw.
                Assert.Equal(new DateTime(2027, 1, 13, 9, 0, 0), w.GetOccurrence(new DateTime(2027, 1, 13, 9, 0, 0)).Start);
                Assert.ThrowsAny<Exception>(() => w.GetOccurrence(new DateTime(2027, 1, 6, 9, 0, 0)));
                Assert.ThrowsAny<Exception>(() => w.GetOccurrence(new DateTime(2027, 2, 1, 9, 0, 0)));
                Outlook.RecurrencePattern nth = Item(h.Folder(Own), byDay).GetRecurrencePattern();
                // monthlyByDay maps to the nth-weekday monthly type.
                Assert.Equal(Outlook.OlRecurrenceType.olRecursMonthNth, nth.RecurrenceType);
                Assert.NotNull(nth.GetOccurrence(new DateTime(2027, 3, 8, 8, 0, 0)));
                Assert.Equal(Outlook.OlRecurrenceType.olRecursDaily, Item(h.Folder(Own), daily).GetRecurrencePattern().RecurrenceType);
                Assert.Equal(Outlook.OlRecurrenceType.olRecursYearly, Item(h.Folder(Own), yearly).GetRecurrencePattern().RecurrenceType);
            }
        }

        [Fact]
        public void RestoreWithoutAServerSaysSoAndBuildsNothing()
        {
            Seed();
            Entry("ana", "First", 20270104, 90000, 30);
            // Points the add-in at a loopback address where the test expects no database to
            // answer, so connecting fails.
            new Utilitarios().setServerHKCU("127.0.0.3");
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                // The connection error is shown with the Restaura bdconnect: prefix. No calendar
                // folder is created, so looking one up throws, and the login flag stays false.
                Assert.Contains(Boxes.Seen, m => m.StartsWith("Restaura bdconnect: "));
                Assert.Throws<System.Runtime.InteropServices.COMException>(() => h.Folder(Own));
                Assert.False(h.AddIn.logonOk);
            }
        }

        [Fact]
        public void LaterRestoreEmptiesTheCurrentFolderAndFillsItAgain()
        {
            Seed();
            Entry("ana", "First", 20270104, 90000, 30);
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                // Added after the first restore, so it can reach the folder only through the
                // second one.
                Repeats(Entry("ana", "Second", 20270115, 90000, 30), "daily", 20270120, 1, "nnnnnnn");
                // The server's dates read the same where the culture puts the month first.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // The culture is put back in finally, so a failing restore cannot leave en-US on
                // the thread for later tests.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                try { h.Button("Restore").Execute(); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }

                // Exactly the two server entries: the folder was emptied and refilled, so First is
                // not there twice.
                Assert.Equal(new[] { "First", "Second" }, h.Folder(Own).Items.Cast<Outlook.AppointmentItem>().Select(a => a.Subject).OrderBy(s => s));
                Assert.Equal(new[] { new DateTime(2027, 1, 4, 9, 0, 0), new DateTime(2027, 1, 15, 9, 0, 0) }, h.Folder(Own).Items.Cast<Outlook.AppointmentItem>().OrderBy(a => a.Subject).Select(a => a.Start));
                // Filling the folder writes nothing back: the server still has just the two
                // entries.
                Assert.Equal(2, Count("select count(*) from webcal_entry"));
            }
        }

        [Fact]
        public void TimerSyncsTheServerAndOutlookBothWays()
        {
            Seed();
            int changed = Entry("ana", "Before", 20270104, 90000, 30);
            int gone = Entry("ana", "Gone", 20270105, 90000, 30);
            int weekly = Entry("ana", "Weekly", 20270104, 90000, 30);
            Repeats(weekly, "weekly", 0, 1, "nynynnn");
            using (Host h = new Host())
            {
                // An item left in the folder from an earlier session, never sent to the server.
                Outlook.MAPIFolder own = ((Outlook.MAPIFolder)h.Folder("Calendar").Parent).Folders.Add(Own, Outlook.OlDefaultFolders.olFolderCalendar);
                // The tick is expected to give this item a server entry and set its calid.
                Add(own, "Offline");

                h.Tick();
                // Four items: the three server entries plus Offline, which now has its new server
                // id in calid.
                Assert.Equal(4, own.Items.Count);
                int offline = Count("select cal_id from webcal_entry where cal_name = 'Offline'");
                Assert.Equal(offline, Convert.ToInt32(Item(own, offline).UserProperties["calid"].Value));

                Db.Exec("update webcal_entry set cal_name = 'After' where cal_id = @p0", changed);
                // The new stamp lies past the sync time, so the next tick picks up the rename.
                Touch(changed);
                // Removing every link, without touching the stamp, is enough for the tick to drop
                // the item.
                Db.Exec("delete from webcal_entry_user where cal_id = @p0", gone);
                // Monday, the series' first day, is dropped from it.
                Db.Exec("update webcal_entry_repeats set cal_days = 'nnnynnn' where cal_id = @p0", weekly);
                Touch(weekly);
                h.Tick();
                Assert.Equal("After", Item(own, changed).Subject);
                Assert.Null(Item(own, gone));
                Assert.Equal(Outlook.OlDaysOfWeek.olWednesday, Item(own, weekly).GetRecurrencePattern().DayOfWeekMask);
                // No messages at all: both ticks ran without errors or refusals.
                Assert.Empty(Boxes.Seen);

                // Restore clicked while a tick runs (the tick's update of 'changed' raises ItemChange):
                // once both are over, adds reach the server again.
                Touch(changed);
                // The handler fires when the tick rewrites the touched item, so Restore runs
                // nested inside the tick's update.
                Outlook.ItemsEvents_ItemChangeEventHandler click = delegate { h.Button("Restore").Execute(); };
                own.Items.ItemChange += click;
                h.Tick();
                // Detached before the add, so only the add handler runs on it.
                own.Items.ItemChange -= click;
                Add(own, "Later");
                // A count of 1 shows the add handler ran once and was not left switched off by the
                // nested tick and restore.
                Assert.Equal(1, Count("select count(*) from webcal_entry where cal_name = 'Later'"));
            }
        }

        [Fact]
        public void AddsReachTheServerWhereTheFolderMayWrite()
        {
            Seed();
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                // Adding to ana's own folder creates an entry with her as creator and the item's
                // start as date and time.
                Outlook.AppointmentItem a = Add(h.Folder(Own), "New");
                int id = Count("select cal_id from webcal_entry where cal_name = 'New' and cal_create_by = 'ana' and cal_date = 20270120 and cal_time = 140000");
                // The item gets the new id in calid, and the owner's link row stores the item's
                // EntryID as cal_id_outlook.
                Assert.Equal(id, Convert.ToInt32(a.UserProperties["calid"].Value));
                Assert.Equal(a.EntryID, Db.Scalar("select cal_id_outlook from webcal_entry_user where cal_id = @p0 and cal_login = 'ana' and cal_status = 'O'", id));

                // eva's folder is READ: the add is refused with a message, the item is taken out
                // of the folder and nothing reaches the server.
                Add(h.Folder(Eva), "Not allowed");
                Assert.Contains("Does not have permissions to add!!!", Boxes.Seen);
                Assert.Equal(0, h.Folder(Eva).Items.Count);
                Assert.Equal(0, Count("select count(*) from webcal_entry where cal_name = 'Not allowed'"));
            }
        }

        [Fact]
        public void ChangesReachTheServerOnlyWhereTheRulesAllow()
        {
            Seed();
            int own = Entry("ana", "Own", 20270104, 90000, 30);
            int ruis = Entry("rui", "By Rui", 20270105, 90000, 30);
            // In rui's calendar, but with ana as creator.
            int anas = Entry("rui", "By Ana", 20270106, 90000, 30, "ana");
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                Outlook.AppointmentItem a = Item(h.Folder(Own), own);
                a.Subject = "Own changed";
                // A saved change updates the server row at once, without a tick.
                a.Save();
                Assert.Equal("Own changed", Db.Scalar("select cal_name from webcal_entry where cal_id = @p0", own));
                // In rui's WOWN calendar ana may change what she created, and only that.
                a = Item(h.Folder(Rui), anas);
                a.Subject = "Ana's changed";
                a.Save();
                Assert.Equal("Ana's changed", Db.Scalar("select cal_name from webcal_entry where cal_id = @p0", anas));

                // Created by rui, so the change is refused: both the item and the server keep the
                // old subject.
                Outlook.AppointmentItem r = Item(h.Folder(Rui), ruis);
                r.Subject = "Changed by Ana";
                r.Save();
                Assert.Contains("Does not have permissions to modify this appointment!!!", Boxes.Seen);
                Assert.Equal("By Rui", Item(h.Folder(Rui), ruis).Subject);
                Assert.Equal("By Rui", Db.Scalar("select cal_name from webcal_entry where cal_id = @p0", ruis));

                // An entry gone from the server: the handler shows the error instead of letting it out.
                Db.Exec("delete from webcal_entry_user where cal_id = @p0", own);
                a = Item(h.Folder(Own), own);
                a.Subject = "Gone";
                a.Save();
                Assert.Contains(Boxes.Seen, m => m.StartsWith("erro ItemChange_: "));
            }
        }

        [Fact]
        public void AChangedOccurrenceBecomesAnItemOfItsOwn()
        {
            Seed();
            int weekly = Entry("ana", "Weekly", 20270104, 90000, 30);
            // Monday only, 4 to 31 January.
            Repeats(weekly, "weekly", 20270131, 1, "nynnnnn");
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                // 11 January is the series' second Monday.
                Outlook.AppointmentItem o = Item(h.Folder(Own), weekly).GetRecurrencePattern().GetOccurrence(new DateTime(2027, 1, 11, 9, 0, 0));
                o.Subject = "Moved";
                o.Start = new DateTime(2027, 1, 12, 15, 0, 0);
                o.Save();

                // The moved occurrence becomes a separate entry at its new date and time, 20270112
                // and 150000. The series gets an exception for the original date 20270111, not the
                // new one.
                int moved = Count("select cal_id from webcal_entry where cal_name = 'Moved' and cal_date = 20270112 and cal_time = 150000");
                Assert.NotNull(Item(h.Folder(Own), moved));
                Assert.Equal(1, Count("select count(*) from webcal_entry_repeats_not where cal_id = @p0 and cal_date = 20270111", weekly));
            }
        }

        [Fact]
        public void DeletesReachTheServerOnlyWhereTheRulesAllow()
        {
            Seed();
            int own = Entry("ana", "Own", 20270104, 90000, 30);
            int evas = Entry("eva", "Eva's", 20270105, 90000, 30);
            int gone = Entry("ana", "Gone", 20270106, 90000, 30);
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                // ana is the entry's only participant, so deleting her item removes the whole
                // entry.
                Item(h.Folder(Own), own).Delete();
                Assert.Equal(0, Count("select count(*) from webcal_entry where cal_id = @p0", own));
                // An entry gone from the server: the handler shows the error instead of letting it out.
                Db.Exec("delete from webcal_entry_user where cal_id = @p0", gone);
                Item(h.Folder(Own), gone).Delete();
                Assert.Contains(Boxes.Seen, m => m.StartsWith("erro ItemRemove: "));

                h.Explorer.CurrentFolder = h.Folder(Eva);
                // eva's folder is READ: the delete is refused with a message, the item stays in
                // the folder with its subject, and eva's link row stays.
                Item(h.Folder(Eva), evas).Delete();
                Assert.Contains("Does not have permissions to erase this appointment!!!", Boxes.Seen);
                Assert.Equal("Eva's", Item(h.Folder(Eva), evas).Subject);
                Assert.Equal(1, Count("select count(*) from webcal_entry_user where cal_id = @p0", evas));
            }
        }

        [Fact]
        public void PastedItemsBecomeNewEntriesOfTheTargetCalendar()
        {
            Seed();
            int own = Entry("ana", "Copied", 20270104, 90000, 30);
            using (Host h = new Host())
            {
                h.Button("Restore").Execute();
                h.Explorer.AddToSelection(Item(h.Folder(Own), own));
                // Copying ana's item and pasting it into rui's folder makes a new entry owned by
                // rui, with a new id. The original stays in ana's folder under its own id.
                h.Explorer.Copy();
                h.Explorer.CurrentFolder = h.Folder(Rui);
                h.Explorer.Paste();

                int pasted = Count("select e.cal_id from webcal_entry e join webcal_entry_user u on u.cal_id = e.cal_id where e.cal_name = 'Copied' and u.cal_login = 'rui' and u.cal_status = 'O'");
                Assert.NotEqual(own, pasted);
                Assert.NotNull(Item(h.Folder(Rui), pasted));
                Assert.NotNull(Item(h.Folder(Own), own));
            }
        }

        [Fact]
        public void SettingsAndCalendarsOpenTheirFormsAndClosingStopsTheTimer()
        {
            Seed();
            // Not in a using block: the host is disposed by hand, so the timer can be taken before
            // disposal and checked after it.
            Host h = new Host();
            h.Button("Settings").Execute();
            h.Button("Calendars").Execute();
            // Each button opens its own form; both are disposed here so they do not stay open
            // after the test.
            Form[] open = Application.OpenForms.Cast<Form>().Where(f => f is FormConnector || f is Assist).ToArray();
            Assert.Equal(2, open.Length);
            foreach (Form f in open) f.Dispose();

            // The private timer field is read by reflection before disposal, so the same timer
            // object can be checked afterwards.
            System.Timers.Timer clock = (System.Timers.Timer)typeof(Connect).GetField("Clock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(h.AddIn);
            h.Dispose();
            // Closing the add-in stops the timer and shows the closing message.
            Assert.False(clock.Enabled);
            Assert.Contains("Closing TalbeNex...", Boxes.Seen);
        }

        [Fact]
        public void PublicMembersWorkOnAStartedAddIn()
        {
            Seed();
            int own = Entry("ana", "Own", 20270104, 90000, 30);
            Entry("rui", "Rui's", 20270105, 90000, 30);
            using (Host h = new Host())
            {
                // Called directly instead of through the buttons: the login check sets logonOk.
                h.AddIn.testar_login();
                Assert.True(h.AddIn.logonOk);
                // Two restores in a row leave one copy of each item and add no server entries.
                h.AddIn.Restaurar_Total();
                h.AddIn.Restaurar_Total();
                Assert.NotNull(Item(h.Folder(Own), own));
                Assert.Equal(1, h.Folder(Rui).Items.Count);
                Assert.Equal(2, Count("select count(*) from webcal_entry"));

                // Makes an item with the subject for events in the default calendar, read back as
                // Items[1] because COM collections count from 1.
                Outlook.AppointmentItem e = h.AddIn.createAppointForEvents();
                Outlook.MAPIFolder calendar = h.Folder("Calendar");
                Assert.Equal("for events", ((Outlook.AppointmentItem)calendar.Items[1]).Subject);
                // delAppt removes it for good: it is in neither the calendar nor Deleted Items.
                h.AddIn.delAppt(e);
                Assert.Equal(0, calendar.Items.Count);
                Assert.DoesNotContain(h.Folder("Deleted Items").Items.Cast<Outlook.AppointmentItem>(), a => a.Subject == "for events");
            }
        }
    }
}
