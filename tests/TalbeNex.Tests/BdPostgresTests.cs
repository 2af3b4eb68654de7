/*
 * Checks the PostgreSQL data layer with the login ana. Each test builds an Outlook appointment or
 * inserts rows with SQL, then calls BdPostgres to insert, update or delete. It reads the rows back
 * through BdPostgres's getters and checks them column by column. The constructor calls Db.Reset
 * and Db.Settings and connects before each test, and Dispose disconnects after it. xUnit makes a
 * new instance for every test, so each test gets its own connection. Dates and times are compared
 * as integers such as 20240304 and 93000.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace TalbeNex.Tests
{
    public class BdPostgresTests : IDisposable
    {
        readonly BdPostgres bd = new BdPostgres();
        readonly Utilitarios u = new Utilitarios();

        public BdPostgresTests()
        {
            // Later asserts count whole tables, such as the single webcal_site_extras row after an
            // update, and one test expects its entry to get id 2. So each test needs the tables to
            // hold only its own rows.
            Db.Reset();
            Db.Settings("ana");
            bd.connect();
        }

        public void Dispose() { bd.disconect(); }

        /// <summary>
        /// Saves a one-hour appointment with the body Pauta in the default calendar, so the item
        /// already has an EntryID when the data layer sees it; callers set the remaining fields.
        /// </summary>
        static Outlook.AppointmentItem NewItem(string subject, DateTime start)
        {
            Outlook.MAPIFolder calendar = new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            Outlook.AppointmentItem item = (Outlook.AppointmentItem)calendar.Items.Add(Outlook.OlItemType.olAppointmentItem);
            item.Subject = subject;
            item.Body = "Pauta";
            item.Start = start;
            item.Duration = 60;
            item.Save();
            return item;
        }

        /// <summary>
        /// Reads the id that insertAppointmentByUser leaves in the item's calid user property; it
        /// is compared below with the entry's cal_id, and the value is converted because the
        /// property returns an object.
        /// </summary>
        static int CalId(Outlook.AppointmentItem item) { return Convert.ToInt32(item.UserProperties["calid"].Value); }

        [Fact]
        public void InsertedSeriesReadsBackWithItsRowsAndLink()
        {
            // A weekly series on Mondays and Wednesdays in March 2024 without Wednesday the 6th.
            Outlook.AppointmentItem item = NewItem("Reunião", new DateTime(2024, 3, 4, 9, 30, 0));
            item.Location = "Sala 2";
            item.ReminderSet = true;
            item.ReminderMinutesBeforeStart = 15;
            item.Sensitivity = Outlook.OlSensitivity.olPrivate;
            item.Importance = Outlook.OlImportance.olImportanceHigh;
            Outlook.RecurrencePattern rp = item.GetRecurrencePattern();
            rp.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
            rp.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday | Outlook.OlDaysOfWeek.olWednesday;
            rp.Interval = 1;
            rp.PatternStartDate = new DateTime(2024, 3, 4);
            rp.PatternEndDate = new DateTime(2024, 3, 27);
            item.Save();
            // The removed 6 March occurrence becomes the series' one exception row.
            rp.GetOccurrence(new DateTime(2024, 3, 6, 9, 30, 0)).Delete();

            // One call writes the entry, its link row and its side rows; everything below reads
            // them back by the id left on the item.
            bd.insertAppointmentByUser("ana", item);

            int cal_id = CalId(item);
            DataRow e = bd.getAppointmentsByCalId(cal_id).Rows[0];
            Assert.Equal(cal_id, (int)e[0]);
            Assert.Equal("ana", (string)e[3]);
            // Dates are stored as yyyymmdd integers and times as HHmmss, so 9:30:00 becomes 93000,
            // with no leading zero.
            Assert.Equal(20240304, (int)e[4]);
            Assert.Equal(93000, (int)e[5]);
            // The modification date must equal the server's current timestamp as converted by
            // retornaData, not the client's clock.
            Assert.Equal(u.retornaData(bd.datetimePostgreSQL()), (int)e[6]);
            Assert.Equal(60, (int)e[8]);
            // High importance is stored as priority 3; the update test shows low as 1.
            Assert.Equal(3, (int)e[9]);
            Assert.Equal("M", (string)e[10]);
            // A private item is stored with access R; an item left at the default sensitivity
            // reads P in the update test.
            Assert.Equal("R", (string)e[11]);
            Assert.Equal("Reunião", (string)e[12]);
            Assert.Equal("Pauta", (string)e[13]);
            // Location and reminder live in side rows, not in the entry: the location text is in
            // column 2 and the reminder's 15 minutes in column 5, as text.
            Assert.Equal("Sala 2", (string)bd.getLocationByCal_id(cal_id).Rows[0][2]);
            Assert.Equal("15", bd.getReminderByCal_id(cal_id).Rows[0][5].ToString());
            DataRow r = bd.getRecurrentByCal_id(cal_id).Rows[0];
            // The day string holds seven flags starting with Sunday, so nynynnn marks Monday and
            // Wednesday; the end is the pattern's last day and the frequency is the interval.
            Assert.Equal(new object[] { "weekly", 20240327, 1, "nynynnn" }, new object[] { r[1], r[2], r[3], r[4] });
            DataTable not = bd.getRecurrentExceptionsByCal_id(cal_id);
            // Exactly one exception row, dated 20240306, for the deleted occurrence.
            Assert.Equal(20240306, (int)Assert.Single(not.Rows.Cast<DataRow>())[0]);

            // The saved item is linked: its EntryID finds the organiser's row.
            Assert.False(string.IsNullOrEmpty(item.EntryID));
            // The link row ties the Outlook EntryID to the entry and the login, with status O for
            // the organiser; it can be found either by EntryID or by id and login.
            DataRow link = Assert.Single(bd.getEntryUserByIdOutlook(item.EntryID).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { cal_id, "ana", "O" }, new object[] { link[0], link[1], link[2] });
            Assert.Equal("O", bd.getEntryUserByCal_id(cal_id, "ana").Rows[0][2]);
        }

        [Fact]
        public void UpdateRewritesTheEntryAndItsRows()
        {
            Outlook.AppointmentItem item = NewItem("Almoço", new DateTime(2024, 5, 2, 12, 0, 0));
            item.Location = "Cantina";
            item.ReminderSet = true;
            // The first insert also writes location and reminder rows, which the update has to
            // rewrite rather than add to.
            bd.insertAppointmentByUser("ana", item);

            item.Subject = "Almoço de equipa";
            item.Location = "Terraço";
            item.ReminderSet = false;
            item.AllDayEvent = true;
            item.Importance = Outlook.OlImportance.olImportanceLow;
            Outlook.RecurrencePattern rp = item.GetRecurrencePattern();
            rp.RecurrenceType = Outlook.OlRecurrenceType.olRecursDaily;
            rp.Interval = 2;
            // The update reads the item's current fields; none of these edits are saved to Outlook
            // first.
            bd.updateAppointmentByUser("ana", item);

            int cal_id = CalId(item);
            DataRow e = bd.getAppointmentsByCalId(cal_id).Rows[0];
            // An all-day event is stored with time -1, low importance as priority 1, and the
            // default sensitivity as access P.
            Assert.Equal(new object[] { -1, 1, "M", "P", "Almoço de equipa" }, new object[] { e[5], e[9], e[10], e[11], e[12] });
            Assert.Equal("Terraço", (string)bd.getLocationByCal_id(cal_id).Rows[0][2]);
            // Turning the reminder off removes its row instead of leaving a disabled one.
            Assert.Equal(0, bd.getReminderByCal_id(cal_id).Rows.Count);
            DataRow r = bd.getRecurrentByCal_id(cal_id).Rows[0];
            // A daily pattern with no end date is stored with end 0, and the interval 2 becomes
            // the frequency.
            Assert.Equal(new object[] { "daily", 0, 2 }, new object[] { r[1], r[2], r[3] });
            // One site-extras row in all: the new location replaced the old one and the reminder
            // row is gone.
            Assert.Equal(1, (long)Db.Scalar("select count(*) from webcal_site_extras"));
        }

        [Fact]
        public void DeleteRemovesTheEntryOnlyWhenNoParticipantIsLeft()
        {
            Outlook.AppointmentItem item = NewItem("Visita", new DateTime(2024, 6, 10, 15, 0, 0));
            item.Location = "Porto";
            bd.insertAppointmentByUser("ana", item);
            int cal_id = CalId(item);
            // rui joins as a second participant with status A, written straight into the table.
            Db.Exec("insert into webcal_entry_user (cal_id, cal_login, cal_status) values (@p0, 'rui', 'A')", cal_id);

            // Deleting for ana drops only her link; rui stays, and so do the entry and its
            // location row.
            bd.deleteAppointmentByUser("ana", item);
            Assert.Equal(0, bd.getEntryUserByCal_id(cal_id, "ana").Rows.Count);
            Assert.Equal("rui", Assert.Single(bd.getParticipantesByCal_id(cal_id).Rows.Cast<DataRow>())[0]);
            Assert.Equal(1, bd.getLocationByCal_id(cal_id).Rows.Count);

            // Removing the last participant deletes the entry and its site-extras rows too.
            bd.deleteAppointmentByUserAndCalId("rui", cal_id);
            Assert.Equal(0, bd.getAppointmentsByCalId(cal_id).Rows.Count);
            Assert.Equal(0, bd.getLocationByCal_id(cal_id).Rows.Count);
        }

        [Fact]
        public void AllAppointmentsAreTheUsersModifiedOnOrAfterTheDate()
        {
            // Traced: ana's entry modified 20240229 is before the date and the third entry is
            // rui's. That leaves ana's 20240301 entry, the second inserted and so id 2, which
            // shows a date equal to the limit counts.
            int[] mod = { 20240229, 20240301, 20240301 };
            string[] who = { "ana", "ana", "rui" };
            for (int i = 0; i < 3; i++)
            {
                int id = (int)Db.Scalar("insert into webcal_entry (cal_create_by, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_priority, cal_type, cal_access, cal_name) values (@p0, 20240305, 100000, @p1, 0, 30, 2, 'E', 'P', 'e') returning cal_id", who[i], mod[i]);
                Db.Exec("insert into webcal_entry_user (cal_id, cal_login, cal_status) values (@p0, @p1, 'O')", id, who[i]);
            }

            DataRow row = Assert.Single(bd.getAllAppointmentsByUser("ana", 20240301).Rows.Cast<DataRow>());
            Assert.Equal(2, (int)row[0]);
        }

        [Fact]
        public void AssistantsAndPermissions()
        {
            // Columns are boss, assistant, permission: rui assists ana and eva, eva assists ana,
            // and ana assists nobody.
            Db.Exec("insert into webcal_asst values ('ana', 'rui', 'WALL'), ('eva', 'rui', 'READ'), ('ana', 'eva', 'WOWN')");

            // getAssistente takes an assistant and returns the bosses; getPermissoes takes the
            // boss first, then the assistant.
            DataTable bosses = bd.getAssistente("rui");
            Assert.Equal(new[] { "ana", "eva" }, bosses.Rows.Cast<DataRow>().Select(b => (string)b[0]).OrderBy(b => b));
            Assert.Equal("READ", bd.getPermissoes("eva", "rui").Rows[0][0]);
            Assert.Equal("WOWN", bd.getPermissoes("ana", "eva").Rows[0][0]);
            Assert.Equal(0, bd.getAssistente("ana").Rows.Count);
        }

        [Fact]
        public void SyncStampIsTheServersNow()
        {
            Db.Exec("insert into webcal_sincro values ('ana', 20000101, 0)");
            // The existing row is updated in place: ana still has exactly one row afterwards and
            // rui gets none.
            bd.setNowDataSincroByUser("ana");

            DataRow s = Assert.Single(bd.getSincrodateByUser("ana").Rows.Cast<DataRow>());
            // Column 1, the sync date, now holds the server's current date instead of 20000101.
            Assert.Equal(u.retornaData(bd.datetimePostgreSQL()), (int)s[1]);
            Assert.Equal(0, bd.getSincrodateByUser("rui").Rows.Count);
        }
    }
}
