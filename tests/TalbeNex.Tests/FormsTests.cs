/*
 * These tests drive the settings form and the calendar-choice form by setting their controls and
 * clicking their buttons, then read the stored settings back through Utilitarios getters. Db seeds
 * the settings and database rows beforehand, and Boxes records and closes any message box the
 * forms raise, so the tests can count them.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalbeNex.Tests
{
    /// <summary>The settings and calendar forms, driven through their own controls.</summary>
    public class FormsTests
    {
        static T Find<T>(Form f, string name) where T : Control
        {
            // Searches nested controls too; Single fails the test unless exactly one control has
            // this name.
            return (T)f.Controls.Find(name, true).Single();
        }

        [Fact]
        public void FormConnectorRefusesAnEmptyLoginThenSavesWhatWasTyped()
        {
            // Clears the recorded texts so the message counts below see only this test's boxes.
            Boxes.Start();
            // Seeds server Db.Server, login "old", sync time "5" and interval "1", which the
            // refusal checks expect to find untouched.
            Db.Settings("old");
            Utilitarios u = new Utilitarios();
            BdPostgres bd = new BdPostgres();
            FormConnector f = new FormConnector(ref bd);
            // Show makes the form visible, which PerformClick needs before it will raise Click.
            f.Show();
            try
            {
                // The form fills its login box from the stored settings.
                Assert.Equal("old", Find<TextBox>(f, "txtLogin").Text);
                Find<TextBox>(f, "txtServer").Text = "localhost";
                // Only the login is left empty while the other fields change, so the refusal must
                // also discard the new server, time and interval.
                Find<TextBox>(f, "txtLogin").Text = "";
                Find<TextBox>(f, "txtTimesincro").Text = "7";
                Find<TextBox>(f, "txtEspacotempo").Text = "3";
                Find<Button>(f, "btnSave").PerformClick();
                // Refused: one message, the stored settings unchanged.
                Assert.Single(Boxes.Seen);
                // Still the seeded server, not the typed localhost.
                Assert.Equal(Db.Server, u.getServerHKCU());
                Assert.Equal("old", u.getLoginHKCU());
                Assert.Equal("5", u.getTimesincroHKCU());
                Assert.Equal("1", u.getEspacotempoHKCU());

                Find<TextBox>(f, "txtLogin").Text = "ana";
                Find<Button>(f, "btnSave").PerformClick();
                Assert.Equal("localhost", u.getServerHKCU());
                Assert.Equal("ana", u.getLoginHKCU());
                Assert.Equal("7", u.getTimesincroHKCU());
                Assert.Equal("3", u.getEspacotempoHKCU());
                // A successful save also sets the current calendar to the login's own.
                Assert.Equal("ana", u.getAssistenteHKCU());
                // Then it reconnects and says the server answered.
                Assert.Equal(2, Boxes.Seen.Length);
                Assert.Equal("Connected to the server", Boxes.Seen[1]);
            }
            finally
            {
                f.Dispose();
                // The connection may never have opened; any error here is swallowed so it cannot
                // hide an assertion failure.
                try { bd.disconect(); } catch { }
            }
        }

        [Fact]
        public void AssistListsOwnAndAssistedCalendarsAndStoresTheChoice()
        {
            Boxes.Start();
            // Truncates the tables so the assistant row inserted next is the only one.
            Db.Reset();
            Db.Settings("bob");
            // Grants the test login READ permission on the other login's calendar.
            Db.Exec("insert into webcal_asst (cal_boss, cal_assistant, cal_permission) values (@p0, @p1, @p2)", "ana", "bob", "READ");
            Assist a = new Assist("bob", "strP");
            a.Show();
            try
            {
                ListBox lst = Find<ListBox>(a, "lstCalendars");
                // The login's own calendar comes first, marked WALL, then each calendar it
                // assists, marked with the row's permission.
                Assert.Equal(new[] { "bob WALL", "ana READ" }, lst.Items.Cast<object>().Select(o => o.ToString()));
                // Index 1 picks the assisted calendar rather than the login's own.
                lst.SelectedIndex = 1;
                Find<Button>(a, "btnOk").PerformClick();
                Assert.Equal("ana", new Utilitarios().getAssistenteHKCU());
                Assert.True(a.IsDisposed);
                Assert.Empty(Boxes.Seen);
            }
            finally
            {
                // Runs even if the form already closed itself; calling Dispose again on a disposed
                // form has no further effect.
                a.Dispose();
            }
        }
    }
}
