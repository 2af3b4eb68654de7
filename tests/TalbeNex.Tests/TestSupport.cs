/*
 * Shared helpers for the tests. Boxes runs one background thread that polls the open forms for
 * message boxes, records their text and closes them, so modal calls inside the add-in return. Db
 * runs SQL through Npgsql and writes the add-in's settings. Host connects the add-in to the
 * Outlook application in the startup order a host uses, finds command bar buttons and folders,
 * forces the sync timer to fire, and shuts everything down. Parallel runs are disabled because all
 * of this state is shared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Npgsql;
using Xunit;

// The tests share one database and one settings store, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalbeNex.Tests
{
    /// <summary>
    /// Answers the add-in's message boxes (Utilitarios.escreve shows a modal MessageBox, which
    /// under Mono is a Form in Application.OpenForms) and keeps their texts.
    /// </summary>
    public static class Boxes
    {
        /// <summary>
        /// Doubles as the lock that guards closer.
        /// </summary>
        static readonly List<string> seen = new List<string>();
        static Thread closer;

        public static void Start()
        {
            lock (seen)
            {
                seen.Clear();
                // Only one closer thread exists per process; later calls just clear the texts.
                if (closer != null) return;
                // A background thread does not keep the test process alive after the tests end.
                closer = new Thread(Close) { IsBackground = true };
                closer.Start();
            }
        }

        public static string[] Seen { get { lock (seen) return seen.ToArray(); } }

        static void Close()
        {
            // Looked up once by reflection: the private field holding each message box's text.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            while (true)
            {
                Thread.Sleep(20);
                Form[] forms;
                try
                {
                    // OpenForms changes on other threads while this runs; if the count shifts
                    // before CopyTo, the exception skips this round.
                    forms = new Form[Application.OpenForms.Count];
                    ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
                }
                catch (Exception) { continue; }
                foreach (Form f in forms)
                {
                    // Invoke needs a window handle, so boxes that are not yet created wait for a
                    // later poll.
                    if (f == null || f.GetType().DeclaringType != typeof(MessageBox) || !f.IsHandleCreated) continue;
                    try
                    {
                        // Runs on the thread that owns the box, which Close requires.
                        f.Invoke((MethodInvoker)delegate
                        {
                            // The box may have closed, or may not be shown yet, by the time the
                            // delegate runs.
                            if (f.IsDisposed || !f.Visible) return;
                            lock (seen) seen.Add((string)text.GetValue(f));
                            // Closing ends the modal dialog, so the call that showed it returns.
                            f.Close();
                        });
                    }
                    catch (Exception) { }
                }
            }
        }
    }

    /// <summary>The database that .ci/run starts, and the add-in's settings pointed at it.</summary>
    public static class Db
    {
        public const string Server = "127.0.0.1";
        const string conn = "Host=" + Server + ";Port=5432;Database=webcal;Username=webcal;Password=webcal";

        public static void Reset()
        {
            // restart identity resets the serial counters, so generated ids start again in every
            // test that calls Reset.
            Exec("truncate webcal_user, webcal_entry, webcal_entry_user, webcal_entry_repeats, webcal_entry_repeats_not, webcal_site_extras, webcal_categories, webcal_asst, webcal_sincro restart identity");
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (NpgsqlConnection c = new NpgsqlConnection(conn))
            {
                c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
                {
                    // Arguments bind by position to @p0, @p1 and so on in the SQL.
                    for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Same path as Scalar, with the result discarded.
        /// </summary>
        public static void Exec(string sql, params object[] args) { Scalar(sql, args); }

        /// <summary>Saves the settings as FormConnector does; the current calendar is the login's own.</summary>
        public static void Settings(string login)
        {
            // Uses the same setters whose values the add-in reads back.
            Utilitarios u = new Utilitarios();
            u.setServerHKCU(Server);
            u.setLoginHKCU(login);
            u.setAssistenteHKCU(login);
            u.setTimesincroHKCU("5");
            u.setEspacotempoHKCU("1");
        }
    }

    /// <summary>Starts the add-in in the stand-in Outlook as example/OutlookHost does.</summary>
    public sealed class Host : IDisposable
    {
        public readonly Outlook.Application App = new Outlook.Application();
        public readonly Connect AddIn = new Connect();
        public Outlook.Explorer Explorer;
        /// <summary>
        /// Empty custom array, passed by ref to every add-in lifecycle call.
        /// </summary>
        Array custom = new object[0];

        public Host()
        {
            Boxes.Start();
            AddIn.OnConnection(App, Extensibility.ext_ConnectMode.ext_cm_Startup, AddIn, ref custom);
            AddIn.OnStartupComplete(ref custom);
            // Taken after startup, so Button can search the command bars the add-in has added.
            Explorer = App.ActiveExplorer();
        }

        public Microsoft.Office.Core.CommandBarButton Button(string caption)
        {
            // Returns the first control with a matching caption across all bars, or null if none
            // matches.
            foreach (Microsoft.Office.Core.CommandBar bar in Explorer.CommandBars)
                foreach (Microsoft.Office.Core.CommandBarControl c in bar.Controls)
                    if (c.Caption == caption) return (Microsoft.Office.Core.CommandBarButton)c;
            return null;
        }

        public Outlook.MAPIFolder Folder(string name)
        {
            Outlook.MAPIFolder calendar = App.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            // The named folder is a sibling of the default calendar under the same parent.
            return ((Outlook.MAPIFolder)calendar.Parent).Folders[name];
        }

        /// <summary>Runs one pass of the add-in's sync timer now, and waits until it has re-armed.</summary>
        public void Tick()
        {
            FieldInfo f = typeof(Connect).GetField("Clock", BindingFlags.NonPublic | BindingFlags.Instance);
            System.Timers.Timer clock = (System.Timers.Timer)f.GetValue(AddIn);
            // A 1 ms interval makes the pending timer fire almost at once.
            clock.Interval = 1;
            // The add-in swaps Clock for a new timer when it re-arms; this polls every 50 ms, for
            // at most 600 × 50 ms = 30 s, until the reference changes.
            for (int i = 0; i < 600 && f.GetValue(AddIn) == clock; i++) Thread.Sleep(50);
            Assert.NotSame(clock, f.GetValue(AddIn));
        }

        public void Dispose()
        {
            // The explorer and application close before the add-in's shutdown calls, reversing the
            // order used in the constructor.
            Explorer.Close();
            App.Quit();
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
