using Extensibility;
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using Npgsql;
using System.Data;
using Microsoft.Win32;

namespace TalbeNex
{
    [GuidAttribute("8653F7A0-BB10-49D8-B4BD-ECEBC84A40EF"), ProgId("IPConector.Connect")]
    public partial class Connect : IDTExtensibility2
    {
        /// <summary>
        /// The host object exactly as OnConnection received it; the helpers that need Outlook cast
        /// it back to Outlook.Application each time they run.
        /// </summary>
        private object applicationObject;
        private object addInInstance;
        /// <summary>
        /// Created, logged on and cleared again inside delAppt only; GetMessageFromOutlookItem
        /// depends on it being logged on at the moment it runs.
        /// </summary>
        public MAPI.Session MAPISession;
        public Outlook.Application myOlApp;
        /// <summary>
        /// Raised by Explorer_BeforeItemCopy and read and then lowered by Explorer_BeforeItemPaste,
        /// so only a paste that follows a copy in the same explorer rewrites the calid of the
        /// pasted items.
        /// </summary>
        public bool ev_copy;
        /// <summary>
        /// Result of the most recent connect attempt. The item handlers and the sync methods do
        /// their work only while it is true and otherwise just show the settings message.
        /// </summary>
        public bool logonOk;
        /// <summary>
        /// Login for which the folders were last built. A mismatch with the current login makes the
        /// timer, the Restore button and Restaurar_Total rebuild the folders, and makes sincroTotal
        /// ignore the saved sync time and use the full window instead.
        /// </summary>
        public string loginC;
        /// <summary>
        /// Number of 30-day periods the full sync window reaches back from the server's clock; for
        /// example, 2 makes the window start 60 days before the server time.
        /// </summary>
        public int espacotempo;
        /// <summary>
        /// Minutes between timer runs; startTimer reads it again before each run and turns it into
        /// milliseconds.
        /// </summary>
        public int timesincro;
        public int folderitens;
        /// <summary>
        /// Item count of each add-in folder, at the same index as myMAPIFolders, refreshed by
        /// getFolderItems; myOlItems_ItemRemove compares it with the live count to learn how many
        /// items were removed.
        /// </summary>
        public int[] itensCount;
        /// <summary>
        /// Calendar owners in folder order: index 0 is the login itself, followed by each
        /// assistant, and the same index is used in myMAPIFolders, myOlItems and itensCount.
        /// </summary>
        public string[] assistentes;
        /// <summary>
        /// While not zero, the item event handlers skip their server writes and permission checks.
        /// Code that deletes or recreates Outlook items itself adds 1 first and takes it off at
        /// the end, so those changes are not echoed back to the server or refused as unauthorised.
        /// The timer's thread and the user's may overlap, so each run counts itself in and out
        /// rather than saving and restoring the value.
        /// </summary>
        public int del = 0;
        public int PDel;
        /// <summary>
        /// Permission of the login on the calendar currently being handled, and also the last word
        /// of its folder name, so any lookup of a "Calendar_iPC" folder by name finds the right
        /// folder only after setpermi has run for the same assistant.
        /// </summary>
        public string permi;
        /// <summary>
        /// Number of explorers open at startup, lowered by Explorer_Close; while it is zero a timer
        /// run does no work and does not arm the next run.
        /// </summary>
        public int ExplorerCount; 

        /// <summary>
        /// Parent of the default calendar folder, under which every "Calendar_iPC" folder is looked
        /// up by name and created.
        /// </summary>
        public Outlook.MAPIFolder MAPIRoot;
        public Outlook.Folders folders;
        public Outlook.Explorer explorer;
        public Outlook.Explorers explorers;
        public Outlook.Inspector inspector;
        public Outlook.Inspectors inspectors;
        private ArrayList eventSinks;
        public Outlook.AppointmentItem appointmentItem;

        /// <summary>
        /// Items collections whose ItemAdd, ItemChange and ItemRemove events go to the handlers
        /// below; holding them in a field keeps those collections, and so their handlers, alive
        /// between calls.
        /// </summary>
        public Outlook.Items[] myOlItems;
        /// <summary>
        /// The add-in's calendar folders, one for each entry of assistentes, in the same order.
        /// </summary>
        public Outlook.MAPIFolder[] myMAPIFolders;

        private CommandBarButton MyButtonRestaurar;
        private CommandBarButton MyButtonSettings;

        /// <summary>
        /// Per-session log writer opened by OnConnection with AutoFlush on; most methods write to
        /// it directly, so it has to be open before any other callback runs.
        /// </summary>
        private StreamWriter log_debug;

        private FormConnector f;
        private ProgressBarForm pBarForm;

        /// <summary>
        /// One-shot timer that drives the periodic sync; each run is started from a new instance
        /// that startTimer creates.
        /// </summary>
        private System.Timers.Timer Clock;

        /// <summary>
        /// Paths built once per instance, under the user's roaming application-data folder or, for
        /// the template and the log directory, under the common program files folder.
        /// </summary>
        private string profilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex";
        private string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\server.txt";
        private string filePathA = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\assistente.txt";
        private string filePathL = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\login.txt";
        private string filePathIcs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\ics.ics";
        private string filePathOft = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\TalbeNex\\ipconector.oft";
        private string filePathtimesinco = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\timesincro.txt";
        private string filePathespacotempo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\espacotempo.txt";
        private string directoryPathLog = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\TalbeNex";
        private string filePathLog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TalbeNex\\log.txt";

        private Utilitarios u = new Utilitarios();
        private BdPostgres bd = new BdPostgres();

        public Connect() { }


        /// <summary>
        /// Called by the host when the add-in loads. It only opens the log and keeps the host
        /// references, and leaves folder, toolbar and timer work to OnStartupComplete.
        /// </summary>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            try
            {
                //date log
                if (!Directory.Exists(directoryPath))
                { Directory.CreateDirectory(directoryPath); }
                DateTime d = DateTime.Now;
                // The file name joins the values that u.retornaData and u.retornaTime give for the
                // current moment, so each start writes its own log; if a file with the same name
                // already exists, it is deleted first and a new one is started.
                string filePath4 = directoryPath + "\\log_" + u.retornaData(d).ToString() + "_" + u.retornaTime(d).ToString() + ".txt";
                if (File.Exists(filePath4))
                {
                    File.Delete(filePath4);
                }
                // AppendText creates the file, and AutoFlush pushes each line out as soon as it is
                // written, so the log keeps everything up to a crash.
                log_debug = File.AppendText(filePath4);
                log_debug.AutoFlush = true;
                log_debug.WriteLine("DateTime=" + DateTime.Now.ToString());
                log_debug.WriteLine("-------------------OnConnection-------------------");
            }
            catch (Exception excp)
			{ u.escreve("log_debug erro=" + excp.Message); }

            // The as cast gives null when the host is not Outlook; every later Outlook call goes
            // through this field or through applicationObject.
            myOlApp = application as Outlook.Application;
            applicationObject = application;
            addInInstance = addInInst;

            object appname = applicationObject.GetType().InvokeMember("Name",
                System.Reflection.BindingFlags.GetProperty, null, applicationObject, null);
            if (connectMode != ext_ConnectMode.ext_cm_Startup)
            {
                if (appname.ToString() == "Outlook")
                {
                }
            }
            appname = null;
        }

        /// <summary>
        /// Runs when the add-in unloads. It stops the timer first, so no sync run starts against a
        /// closing connection, then closes the database link and the log, and ignores any errors
        /// from those two steps.
        /// </summary>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            log_debug.WriteLine("-------------------OnDisconnection-------------------");
            u.escreve("Closing TalbeNex...");

            // Enabled false and Stop act on the same flag; Dispose then frees the timer so it can
            // no longer raise Elapsed.
            Clock.Enabled = false;
            Clock.Stop();
            Clock.Dispose();
            try {bd.disconect();} catch (Exception) {}
            
            try
            {
                log_debug.Flush();
                log_debug.Close();
            }
            catch (Exception) { }

            // Dropping every reference to Outlook objects, then running two collect-and-finalize
            // passes, lets the runtime release the COM wrappers those fields held; the second pass
            // frees objects whose only holders were cleared by the first pass's finalizers.
            addInInstance = null;
            applicationObject = null;
            assistentes = null;
            bd = null;
            Clock = null;
            explorer = null;
            explorers =null;
            f = null;
            filePath =null;
            filePathA =null;
            filePathL =null;
            folders = null;
            itensCount =null;
            loginC =null;
            MAPIRoot =null;
            MAPISession =null;
            MyButtonRestaurar = null;
            MyButtonSettings = null;
            myMAPIFolders = null;
            myOlItems = null;
            pBarForm = null;
            permi = null;
            u = null;
            myOlApp = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// Runs once Outlook has finished starting and an explorer exists. It wires the explorer
        /// and application events, builds the toolbar, and starts the timer even when the toolbar
        /// step fails.
        /// </summary>
        public void OnStartupComplete(ref System.Array custom)
        {
            log_debug.WriteLine("-------------------OnStartupComplete-------------------");
            try
            {
                // The add-in's folders live beside the default calendar, under its parent.
                Outlook.NameSpace session = myOlApp.GetNamespace("MAPI");
                MAPIRoot = (Outlook.MAPIFolder)session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Parent;
                // Folder collection that gerarCalendarios searches by name and adds new calendar
                // folders to.
                folders = MAPIRoot.Folders;
                explorer = myOlApp.ActiveExplorer();
                explorers = myOlApp.Explorers;
                // Taken once here; from then on Explorer_Close only lowers it.
                ExplorerCount = explorers.Count;
                // eventSinks keeps a reference to every object whose events are handled here, so
                // their handlers stay attached.
                eventSinks = new ArrayList();
                ((Outlook.ExplorerEvents_10_Event)explorer).BeforeItemCopy += new Outlook.ExplorerEvents_10_BeforeItemCopyEventHandler(Explorer_BeforeItemCopy);
                ((Outlook.ExplorerEvents_10_Event)explorer).BeforeItemPaste += new Outlook.ExplorerEvents_10_BeforeItemPasteEventHandler(Explorer_BeforeItemPaste);
                ((Outlook.ExplorerEvents_10_Event)explorer).Close += new Outlook.ExplorerEvents_10_CloseEventHandler(Explorer_Close);
                ((Outlook.ApplicationEvents_11_Event)myOlApp).Quit += new Outlook.ApplicationEvents_11_QuitEventHandler(myOlApp_Quit);
                // The explorer and the application are added to eventSinks so the wrappers their
                // handlers are attached to stay alive.
                eventSinks.Add(explorer);
                eventSinks.Add(myOlApp);
                // Arguments are Name, Position, MenuBar and Temporary; Temporary true keeps the
                // bar out of Outlook's saved layout, so it is added afresh on each start.
                CommandBar bar = explorer.CommandBars.Add("TalbeNex", MsoBarPosition.msoBarTop, false, true);
                // The last argument, true, makes the button temporary like its bar.
                MyButtonSettings = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                MyButtonSettings.Style = MsoButtonStyle.msoButtonCaption;
                MyButtonSettings.Caption = "Settings";
                MyButtonSettings.Click += new _CommandBarButtonEvents_ClickEventHandler(MyButtonSettings_Click);
                // This button lives only in a local variable, so the eventSinks entry added after
                // the bar is built is the only thing keeping its Click handler attached.
                CommandBarButton MyButtonGerirCalendario = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                MyButtonGerirCalendario.Style = MsoButtonStyle.msoButtonCaption;
                MyButtonGerirCalendario.Caption = "Calendars";
                MyButtonGerirCalendario.Click += new _CommandBarButtonEvents_ClickEventHandler(MyButtonGerirCalendario_Click);
                MyButtonRestaurar = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                MyButtonRestaurar.Style = MsoButtonStyle.msoButtonCaption;
                MyButtonRestaurar.Caption = "Restore";
                MyButtonRestaurar.Click += new _CommandBarButtonEvents_ClickEventHandler(MyButtonRestaurar_Click);
                // The bar was created hidden and is shown only after all three buttons are in
                // place.
                bar.Visible = true;
                eventSinks.Add(MyButtonSettings);
                eventSinks.Add(MyButtonGerirCalendario);
                eventSinks.Add(MyButtonRestaurar);
            }
            catch (Exception ex)
            {
                // A failure here leaves explorer, folders or buttons null, but the code that
                // follows still sets the defaults and starts the timer.
                log_debug.WriteLine("erro OnStartupComplete: " + ex.Message + "->" + ex.Source.ToString());
                u.escreve("erro OnStartupComplete: " + ex.Message + "->" + ex.Source.ToString());
            }
            // The timer must exist from the start, so settings never saved get 5 minutes and one
            // period of 30 days.
            if (u.getTimesincroHKCU() == "error") { u.setTimesincroHKCU("5"); }
            // For example, a first start writes "5" and "1", so the first run comes 5 minutes
            // later and reaches back 30 days.
            if (u.getEspacotempoHKCU() == "error") { u.setEspacotempoHKCU("1"); }
            // espacotempo is read only here, while startTimer reads timesincro again before every
            // run, so a changed sync window takes effect only at the next start.
            espacotempo = Convert.ToInt32(u.getEspacotempoHKCU());
            // The timer is the only thing that runs gerarCalendarios unattended; until its first
            // run, or a press of the Restore button, no add-in folder is watched.
            startTimer();
        }

        /// <summary>
        /// Builds the list of calendars (the login's own first, then each one it assists) and their
        /// folders "Calendar_iPC &lt;assistant&gt; &lt;permi&gt;", creating those not there yet.
        /// </summary>
        private void gerarCalendarios()
        {
            // Needs folders from OnStartupComplete and an open connection in bd; it is called by
            // the timer, the Restore button and Restaurar_Total.
            log_debug.WriteLine("-------------------gerarCalendarios-------------------");
            string login = u.getLoginHKCU();
            // The first column of each row returned by bd.getAssistente, trimmed, is read as one
            // assistant's name.
            DataTable dtAssistants = bd.getAssistente(login);
            // One extra slot holds the login itself at index 0; for example, two assistant rows
            // "ana" and "rui" give ["own login", "ana", "rui"].
            assistentes = new string[dtAssistants.Rows.Count + 1];
            assistentes[0] = login;
            for (int i = 0; i < dtAssistants.Rows.Count; i++)
            {
                assistentes[i + 1] = dtAssistants.Rows[i].ItemArray.GetValue(0).ToString().Trim();
            }
            // Handlers from an earlier run, for another login or one that failed, are taken off
            // first so none is attached twice.
            if (myOlItems != null)
            {
                foreach (Outlook.Items items in myOlItems)
                {
                    if (items == null) { continue; }
                    items.ItemAdd -= new Outlook.ItemsEvents_ItemAddEventHandler(myOlItems_ItemAdd);
                    items.ItemChange -= new Outlook.ItemsEvents_ItemChangeEventHandler(myOlItems_ItemChange);
                    items.ItemRemove -= new Outlook.ItemsEvents_ItemRemoveEventHandler(myOlItems_ItemRemove);
                }
            }
            // Fresh arrays replace the old ones, so folders of a previous login are no longer
            // counted, watched or synced.
            myMAPIFolders = new Outlook.MAPIFolder[assistentes.Length];
            myOlItems = new Outlook.Items[assistentes.Length];
            for (int i = 0; i < assistentes.Length; i++)
            {
                // The assistant is stored before getpermi is called because getpermi reads it back
                // through u to choose the permission word that ends the folder name; when the loop
                // ends, the stored assistant is the last entry of the list.
                u.setAssistenteHKCU(assistentes[i]);
                // For example, assistant "ana" with permission "READ" gives the folder name
                // "Calendar_iPC ana READ".
                string nome = "Calendar_iPC " + assistentes[i] + " " + getpermi();
                // The folder indexer throws when no folder has that name, and the catch then
                // creates one of calendar type; any other failure in the lookup also leads to a
                // new folder being added.
                try { myMAPIFolders[i] = folders[nome]; }
                catch { myMAPIFolders[i] = folders.Add(nome, Outlook.OlDefaultFolders.olFolderCalendar); }
                // The Items object is stored before its handlers are attached, so the object the
                // events are wired to is the one the field keeps alive.
                myOlItems[i] = myMAPIFolders[i].Items;
                myOlItems[i].ItemAdd += new Outlook.ItemsEvents_ItemAddEventHandler(myOlItems_ItemAdd);
                myOlItems[i].ItemChange += new Outlook.ItemsEvents_ItemChangeEventHandler(myOlItems_ItemChange);
                myOlItems[i].ItemRemove += new Outlook.ItemsEvents_ItemRemoveEventHandler(myOlItems_ItemRemove);
            }
            // Sized to match the new folder list before getFolderItems fills it, giving
            // myOlItems_ItemRemove a starting count for every folder.
            itensCount = new int[assistentes.Length];
            getFolderItems();
        }


        /// <summary>
        /// Arms the next sync run. It reads the interval again, so a changed setting counts from
        /// the next run on.
        /// </summary>
        public void startTimer()
        {
            timesincro = Convert.ToInt32(u.getTimesincroHKCU());
            // For example, "5" minutes gives 5*60*1000 = 300000 ms; a value that is not a whole
            // number makes Convert.ToInt32 throw here.
            this.Clock = new System.Timers.Timer((timesincro*60*1000) );
            this.Clock.Elapsed += new System.Timers.ElapsedEventHandler(Clock_Elapsed);
            // With AutoReset off the timer fires only once. Clock_Elapsed calls startTimer again
            // after its work is done, so runs never overlap and each wait starts after the
            // previous sync has finished.
            this.Clock.AutoReset = false;
            this.Clock.Start();
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer, so it can run at the same time as
        /// Outlook event handlers on the user's thread.
        /// </summary>
        private void Clock_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            log_debug.WriteLine("-------------------Clock_Elapsed-------------------");
            // Events that fire while the sync creates and deletes items must not write back to the
            // server, so del is raised for the run and lowered again at the end.
            System.Threading.Interlocked.Increment(ref del);
            //eventos do outlook
            log_debug.WriteLine("-------------------Clock_Elapsed_reset_events-------------------");
            #region
            // Only the timer held in Clock counts, and a run with no explorer left neither syncs
            // nor arms the next run, which ends the cycle once the last explorer has closed.
            if (sender == this.Clock && ExplorerCount != 0)
            {
                log_debug.WriteLine("-------------------Clock_Elapsed_sender==Clock -------------------");
                // u returns the text "error" for a setting that has not been saved, so all three
                // settings must be present before a connection is tried.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {
                    try
                    {
                        // The connection is closed and opened again on every run; a failed close
                        // is ignored, so the first run also gets through.
                        try { bd.disconect(); } catch { }
                        bd.connect();
                        logonOk = true;
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!1");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!1");
                        logonOk = false;
                    }
                }
                else { logonOk = false; }
                // When logonOk is false the run skips all work but still arms the next one, so the
                // add-in keeps trying every interval.
                if (logonOk)
                {
                    log_debug.WriteLine("-------------------Clock_Elapsed_logonOk -------------------");
                    try
                    {
                        string login = u.getLoginHKCU();
                        #region gerarcalendarios
                        try
                        {
                            // loginC is set only after a complete run, so after a start or a
                            // change of login the folders are rebuilt, and sincroTotal also uses
                            // the full window.
                            if (login != loginC)
                            {
                                gerarCalendarios();
                            }
                        }
                        catch (Exception exg)
                        {u.escreve("erro ger: " + exg.Message);}
                        #endregion
                        #region sincronia
                        // A failure in one folder is logged and the loop goes on to the next
                        // folder, so one bad calendar does not block the rest.
                        for (int i = 0; i < myMAPIFolders.Length; i++)
                        {
                            log_debug.WriteLine("-----------Clock_Elapsed_Sincronizar todos os calendarios-" + assistentes[i] + "-------------------");
                            try
                            {
                                // The assistant and its permission are set for each folder before
                                // sincroTotal, because sincroTotal and the methods it calls find
                                // the folder by assistant and permi.
                                u.setAssistenteHKCU(assistentes[i]);
                                setpermi();
                                sincroTotal();
                                try { getFolderItems(); }
                                catch (Exception exGetItens) {
                                    log_debug.WriteLine("erro Clock_Elapsed sincroTotal getFolderItems: " + exGetItens.Message + " -> " + exGetItens.Source.ToString());
                                    u.escreve("erro Clock_Elapsed sincroTotal getFolderItems: " + exGetItens.Message + " -> " + exGetItens.Source.ToString());}
                            }
                            catch (Exception exRestauratotal)
                            {
                                log_debug.WriteLine("erro Clock_Elapsed restaurar total: " + exRestauratotal.Message);
                                u.escreve("erro Clock_Elapsed restaurar total: " + exRestauratotal.Message);
                            }
                        }
                        #endregion
                        // The server's current time is saved for the login only after every folder
                        // has been handled; the next run's sincroTotal reads it as its starting
                        // point.
                        bd.setNowDataSincroByUser(login);
                        // Setting loginC here makes the next run take the short, saved-time path
                        // in sincroTotal.
                        loginC = login;
                    }
                    catch (Exception exClock)
                    {
                        {
                            log_debug.WriteLine("erro Sinc_Total clock_Elap: " + exClock.Message + " -> " + exClock.Source.ToString());
                            u.escreve("erro Sinc_Total clock_Elap: " + exClock.Message + " -> " + exClock.Source.ToString());
                        }
                    }
                }
                // The next run is armed whether or not this run managed to log on.
                startTimer();
            }
            // del is lowered by this run's share only, not simply set to zero.
            System.Threading.Interlocked.Decrement(ref del);
            #endregion
            log_debug.WriteLine("-------------------Fim_Clock_Elapsed-------------------");
        }

        /// <summary>
        /// Closes the database link, ignoring any failure, and lets go of the explorer references
        /// before Outlook begins to close.
        /// </summary>
        public void OnBeginShutdown(ref System.Array custom)
        {
            log_debug.WriteLine("-------------------OnBeginShutdown-------------------");
            try { bd.disconect(); } catch { }
            explorer = null;
            explorers = null;
        }

        /// <summary>
        /// Opens a FormConnector window and hands it bd by reference; Show does not wait, so the
        /// click returns at once.
        /// </summary>
        private void MyButtonSettings_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            log_debug.WriteLine("-------------------MyButtonSettings_Click-------------------");
            f = new FormConnector(ref bd);
            f.Show();
        }

        /// <summary>
        /// Reconnects with the saved settings, then either opens an Assist window when the login
        /// has assistants, or, when it has none, sets permi to "WALL" and makes the login its own
        /// assistant.
        /// </summary>
        private void MyButtonGerirCalendario_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {
                    try
                    {
                        try { bd.disconect(); } catch (Exception excp) { log_debug.WriteLine(excp.Message); u.escreve(excp.Message); }
                        bd.connect();
                        logonOk = true;
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!2");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!2");
                        logonOk = false;
                    }
                }
                else { logonOk = false; }
                    if (logonOk)
                    {
                        string login = u.getLoginHKCU();
                        DataTable dtAssistants = bd.getAssistente(login);
                        // An empty assistant list means only the login's own calendar exists, and
                        // on its own calendar the login always has "WALL".
                        if (dtAssistants.Rows.Count > 0)
                        {
                            Assist a = new Assist(login, "strP");
                            a.Show();
                        }
                        else
                        {
                            permi = "WALL";
                            u.setAssistenteHKCU(login);
                        }
                    }
                    else
                    {
                        log_debug.WriteLine("Configure TalbeNex Settings");
                        u.escreve("Configure TalbeNex Settings");
                    }
                
            }
            catch (Exception e) { log_debug.WriteLine(e.Message); u.escreve(e.Message); }
        }

        /// <summary>
        /// Restore button. When the folders are not yet built for the current login, it builds them
        /// and syncs every folder. Otherwise it rebuilds only the folder shown in the explorer from
        /// the server's recent rows. del is raised for the whole click, so the deletes and creates
        /// are not sent back to the server.
        /// </summary>
        private void MyButtonRestaurar_Click(Microsoft.Office.Core.CommandBarButton cmdBarbutton, ref bool cancel)
        {
            log_debug.WriteLine("-------------------MyButtonRestaurar_Click-------------------");
            System.Threading.Interlocked.Increment(ref del);
            try
            {
                // The settings check and reconnect follow the same steps as in Clock_Elapsed.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {
                    try
                    {
                        try { bd.disconect(); }
                        catch (Exception) { }
                        try
                        {
                            bd.connect();
                            logonOk = true;
                        }
                        catch (Exception exo)
                        {
                            log_debug.WriteLine("Restaura bdconnect: " + exo.Message);
                            u.escreve("Restaura bdconnect: " + exo.Message);
                            logonOk = false;
                        }
                    }
                    catch
                    {
                        log_debug.WriteLine("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        logonOk = false;
                    }
                }
                else { logonOk = false; }
                    if (logonOk)
                    {
                        string login = u.getLoginHKCU();
                        // A login different from loginC means the folders have not been built for
                        // it, so the whole setup runs instead of a restore.
                        if (login != loginC)//verificar se a carregar as pastas pela primeira vez
                        {
                            gerarCalendarios();
                            //tirar para eventos
                            //carregar a pasta principal
                            explorer.CurrentFolder = myMAPIFolders[0];
                            for (int i = 0; i < myMAPIFolders.Length; i++)
                            {
                                try
                                {
                                    u.setAssistenteHKCU(assistentes[i]);
                                    setpermi();
                                    sincroTotal();
                                    try { getFolderItems(); }
                                    catch (Exception exGetItens) { log_debug.WriteLine("MyButtonRestaurar getFolderItems: " + exGetItens.Message); u.escreve("MyButtonRestaurar getFolderItems: " + exGetItens.Message); }
                                }
                                catch (Exception exss) { log_debug.WriteLine("MyButtonRestaurar sincroTotal: " + exss.Message); u.escreve("MyButtonRestaurar sincroTotal: " + exss.Message); }
                            }
                            // Unlike the timer, this path sets loginC before it saves the sync
                            // time, so a failure to save the time still leaves the folders marked
                            // as built.
                            loginC = login;
                            bd.setNowDataSincroByUser(login);

                        }
                        else
                        {
                            //ir buscar data á bd centrar e depois verificar se é a propria agenda
                            DateTime dt = bd.datetimePostgreSQL();
                            // For example, espacotempo 2 gives a span of 60 days, and dtgestao is
                            // 60 days before the server's current time.
                            TimeSpan tsgd = new TimeSpan(30 * espacotempo, 0, 0, 0, 0);
                            DateTime dtgestao = dt.Subtract(tsgd); //mudar qd quiser 

                            //verificar qual o calendario que restaura
                            string strF = explorer.CurrentFolder.Name;
                            // The assistant is the text between the first two spaces of the folder
                            // name; for "Calendar_iPC ana WALL" these are at 12 and 16, giving
                            // Substring(13, 3) = "ana".
                            int I_indexspace1 = strF.IndexOf(" ", 0);
                            int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
                            // Only a folder with two spaces whose name ends in one of the three
                            // permission words is restored, so any other folder shown in the
                            // explorer is left alone.
                            if (I_indexspace1 != -1 && I_indexspace2 != -1 && (strF.EndsWith("WALL") || strF.EndsWith("READ") || strF.EndsWith("WOWN")))
                            {
                                string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                                // The assistant is stored first because setpermi and the three
                                // steps below all read it back through u.
                                u.setAssistenteHKCU(strAssistant); //validar a primeira vez, caso tenha um assistente q tem um erro de deixar de o ser, entao aqui o assistente é o propria calendario e da erro
                                string assistenteR = u.getAssistenteHKCU();
                                try { setpermi(); }
                                catch (Exception exRpermi) { log_debug.WriteLine("erro rest set permi: " + exRpermi.Message); u.escreve("erro rest set permi: " + exRpermi.Message); }

                                // Order matters: local items are deleted first, then the Outlook
                                // ids the server holds for the assistant are reset, and then items
                                // are recreated from the server rows; each step is attempted even
                                // when an earlier one failed.
                                try { deleteAllAppointmentsInOutlook(); }
                                catch (Exception exResda) { log_debug.WriteLine("Restaurar deleteAllAppointmentsInOutlook" + exResda.Message); u.escreve("Restaurar deleteAllAppointmentsInOutlook" + exResda.Message); }
                                try { bd.resetAllIdOutlookByUser(assistenteR); }
                                catch (Exception exrao) { log_debug.WriteLine("Restaurar resetAllIdOutlookByUser" + exrao.Message); u.escreve("Restaurar resetAllIdOutlookByUser" + exrao.Message); }
                                try { sincroGestorParaOutlook(dtgestao); }
                                catch (Exception exResGO) { log_debug.WriteLine("Restaurar sincroGestorParaOutlook" + exResGO.Message); u.escreve("Restaurar sincroGestorParaOutlook" + exResGO.Message); }
                                for (int j = 1; j < 20; j++)
                                {
                                }
                                // Refreshing the counts after the restore means the deleted and
                                // recreated items are not later mistaken for user removals.
                                try { getFolderItems(); }
                                catch (Exception exGetItens) { log_debug.WriteLine("Restaurar getFolderItems" + exGetItens.Message); u.escreve("Restaurar getFolderItems" + exGetItens.Message); }
                            }

                        }
                    }
                    else
                    {
                        u.escreve("Configure TalbeNex Settings");
                    }
            }
            catch (Exception exRestaurar)
            { log_debug.WriteLine("erro MyButtonRestaurar: " + exRestaurar.Message + " e.Source: " + exRestaurar.Source.ToString());
                u.escreve("erro MyButtonRestaurar: " + exRestaurar.Message + " e.Source: " + exRestaurar.Source.ToString());
            }
            // Takes off the suppression added at the start, so events are handled again.
            System.Threading.Interlocked.Decrement(ref del);

        }
               
        
        
        
        //-------------------------------eventos do outlook------------------------------------------           

        private void myOlItems_ItemAdd(object I)
        {
            // Raised for every appointment added to a watched folder, including the ones the sync
            // creates. Items the user creates, or pastes, carry no calid or carry -1; with write
            // permission they are inserted on the server, and without it they are deleted again.
            // Items that carry a real calid are left alone.
            try
            {
                // The cast below throws for anything that is not an appointment, and that failure
                // is caught and logged by the outer catch.
                if (logonOk)
                {                  
                var AppAdd = (Outlook.AppointmentItem)I;
                // The folder name is read from the item's own parent, not from the explorer, so an
                // item added to a folder that is not on screen is still charged to the right
                // assistant.
                string strF = (string)GetFolderNameFromOutlookItem(AppAdd);
                int I_indexspace1 = strF.IndexOf(" ", 0);
                int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
                // A name without two spaces leaves the stored assistant unchanged, so the previous
                // one is used.
                if (I_indexspace1 != -1 && I_indexspace2 != -1)
                {
                    string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                    u.setAssistenteHKCU(strAssistant); 
                }
                string assistente = u.getAssistenteHKCU();
                string login = u.getLoginHKCU();
                // The permission is worked out here even while del is raised, so each add,
                // including those made by the sync, costs a permission query when the calendar is
                // not the login's own.
                if (assistente == login)
                { permi = "WALL"; }
                else
                {
                    DataTable dtpermi;
                    dtpermi = bd.getPermissoes(assistente, login);
                    // TrimEnd(null) removes trailing white space, so a padded value such as "WALL
                    // " compares equal to "WALL".
                    permi = dtpermi.Rows[0].ItemArray.GetValue(0).ToString().TrimEnd(null);
                }
                setpermi();
                // The add-in's own adds, made while del is raised, skip the server insert and the
                // permission check below.
                if (del == 0)
                {
                    log_debug.WriteLine("-------------------myOlItems_ItemAdd-------------------");
                    int date = u.retornaData(AppAdd.Start);
                    int time = u.retornaTime(AppAdd.Start);
                    #region allday evento do outlook
                    if (AppAdd.AllDayEvent) { time = -1; }
                    #endregion
                    int cal_id;
                    // Any failure to read calid, such as the property being absent, gives -1,
                    // which marks the item as new.
                    try { cal_id = Convert.ToInt32(AppAdd.UserProperties["calid"].Value); }
                    catch { cal_id = -1; }
                    #region verificar permissoes
                    // With "WALL" or "WOWN", a new item is inserted; a non-empty EntryID is first
                    // looked up on the server, so an item already recorded under that EntryID is
                    // not inserted twice.
                    if ((permi.Equals("WALL") || permi.Equals("WOWN")) && cal_id.Equals(-1))
                    {
                        if (AppAdd.EntryID.ToString().Length > 0)
                        {
                            DataTable dtEntry = bd.getEntryUserByIdOutlook(AppAdd.EntryID.ToString());
                            if (dtEntry.Rows.Count == 0)
                            {
                                bd.insertAppointmentByUser(assistente, AppAdd);
                            }                                    
                        } else
                        {bd.insertAppointmentByUser(assistente, AppAdd);}
                    }
                    else if (cal_id < 0)
                    {
                        // Reached only when the item is new and the permission allows no writes,
                        // for example "READ": the item is deleted again, so the calendar keeps
                        // matching the server.
                        u.escreve("Does not have permissions to add!!!");
                        AppAdd.Delete();
                    }
                    #endregion
                }
                // Counts are refreshed even while del is raised, so the ItemRemove baseline
                // includes this item.
                getFolderItems();
                AppAdd = null;
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception ex)
			{ log_debug.WriteLine("erro Add: " + ex.Message + " e.Source: " + ex.Source.ToString());
                u.escreve("erro Add: " + ex.Message + " e.Source: " + ex.Source.ToString());
            }
            I = null;
        }

        /// <summary>
        /// Raised for every save of an item in a watched folder. It looks up the item's server
        /// status and creator, then either sends the change to the server or, when the login may
        /// not change it, replaces the item with a fresh copy built from the server row.
        /// </summary>
        private void myOlItems_ItemChange(object C)
        {
            try
            {
                if (logonOk)
                {//verificar modificar data
                    #region ItemChange_
                    try
                    {
                        // A cast that fails, or a missing calid, throws into the inner catch,
                        // which logs the error and shows it only when del is zero.
                        var AppChange = (Outlook.AppointmentItem)C;
                        string strF = (string)GetFolderNameFromOutlookItem(C);
                        int I_indexspace1 = strF.IndexOf(" ", 0);
                        int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
                        // The assistant is the text between the first two spaces of the parent
                        // folder's name, as in myOlItems_ItemAdd.
                        string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                        u.setAssistenteHKCU(strAssistant);
                        string assistente = u.getAssistenteHKCU();
                        string login = u.getLoginHKCU();
                        // permi is worked out for the assistant just stored, and the rule below
                        // depends on it.
                        setpermi();
                        //ir buscar o id no assistente.
                        int cal_id = Convert.ToInt32(AppChange.UserProperties["calid"].Value);
                        //ir ver qual o cal_status porque pode-se modificar só o organizador
                        DataTable dtcalstat;
                        string calstatus, sqlst;
                        //verificar cal_status na webcal_entry_user
                        sqlst = "select cal_status from webcal_entry_user where cal_login= '" + assistente.Replace("'", "''") + "' and cal_id =" + cal_id + ";";
                        dtcalstat = bd.askDataSet(sqlst);
                        calstatus = dtcalstat.Rows[0].ItemArray.GetValue(0).ToString();
                        //ir ver o cal_create_by na webcal_entry para ver quem é que criou o event
                        DataTable dtcalby;
                        string calby, sqlby;
                        // The login that created the entry; the rule below accepts "WOWN" only
                        // when it equals the current login.
                        sqlby = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                        dtcalby = bd.askDataSet(sqlby);
                        calby = dtcalby.Rows[0].ItemArray.GetValue(0).ToString();
                        // Lookups happen even while del is raised, but only a change made while
                        // del is zero is acted on.
                        if (del == 0)//
                        {
                            log_debug.WriteLine("-------------------myOlItems_ItemChange-------------------");
                            #region ver permissoes
                            // For example, permi "WOWN" with calby equal to the login passes;
                            // permi "WALL" with status "A" does not, and the item is restored from
                            // the server.
                            if ((permi.Equals("WALL") && calstatus.Equals("O")) || (permi.Equals("WOWN") && calby.Equals(login)))
                            {
                                #region atualizar Apps e excp Occurencies
                                try
                                {
                                    // A recurring item with changed single occurrences has each
                                    // one that was not deleted turned into a stand-alone
                                    // appointment, and each changed occurrence is then removed
                                    // from the series.
                                    if (AppChange.IsRecurring)
                                    {
                                        log_debug.WriteLine("itemAppt.IsRecurring");
                                        //verificar excp Occurencies
                                        Outlook.RecurrencePattern rp = AppChange.GetRecurrencePattern();
                                        // Exceptions is 1-based, so the loop runs from 1 to ecount
                                        // inclusive.
                                        int ecount = rp.Exceptions.Count;

                                        if (ecount > 0)
                                        {
                                            for (int j = 1; j <= ecount; j++)
                                            {
                                                try
                                                {
                                                    // An exception marked Deleted is an occurrence the
                                                    // user removed; only exceptions that were changed,
                                                    // not deleted, are copied.
                                                    bool deleted = rp.Exceptions[j].Deleted;
                                                    if (deleted.Equals(false))
                                                    {
                                                        // The new item goes into the same assistant's folder
                                                        // under its current permission name and gets no
                                                        // calid, so ItemAdd treats it as a new item.
                                                        Outlook.AppointmentItem nAppt = (Outlook.AppointmentItem)this.MAPIRoot.Folders["Calendar_iPC " + assistente + " " + permi].Items.Add(Outlook.OlItemType.olAppointmentItem);
                                                        Outlook.AppointmentItem eAppt = rp.Exceptions[j].AppointmentItem;
                                                        try
                                                        {
                                                            // Fields are copied one by one, so the copy keeps
                                                            // the occurrence's own start, end and text rather
                                                            // than the series' values.
                                                            nAppt.Subject = eAppt.Subject;
                                                            nAppt.Body = eAppt.Body;
                                                            nAppt.Location = eAppt.Location;
                                                            nAppt.Start = eAppt.Start;
                                                            nAppt.ResponseRequested = false;
                                                            nAppt.Sensitivity = eAppt.Sensitivity;
                                                            nAppt.ReminderSet = eAppt.ReminderSet;
                                                            nAppt.ReminderMinutesBeforeStart = eAppt.ReminderMinutesBeforeStart;
                                                            nAppt.Categories = eAppt.Categories;
                                                            nAppt.IsOnlineMeeting = eAppt.IsOnlineMeeting;
                                                            nAppt.Importance = eAppt.Importance;
                                                            nAppt.MeetingStatus = eAppt.MeetingStatus;
                                                            nAppt.RequiredAttendees = eAppt.RequiredAttendees;
                                                            nAppt.BusyStatus = eAppt.BusyStatus;
                                                            nAppt.End = eAppt.End;
                                                            nAppt.Duration = eAppt.Duration;
                                                            nAppt.Save();
                                                            nAppt = null;
                                                        }
                                                        catch (Exception exCopy) { log_debug.WriteLine("Exceptions eAppt.Copy() ->" + exCopy.Message); u.escreve("Exceptions eAppt.Copy() ->" + exCopy.Message); }
                                                        // The exception is deleted whether or not the copy
                                                        // succeeded.
                                                        eAppt.Delete();
                                                        nAppt = null;
                                                        eAppt = null;
                                                        // When every occurrence has become an exception, no
                                                        // series is left, so the server entry is deleted.
                                                        if (rp.Occurrences == rp.Exceptions.Count)
                                                        { bd.deleteAppointmentByUserAndCalId(assistente, cal_id); }
                                                        // The series is saved and closed after each
                                                        // exception, and that save raises ItemChange again
                                                        // for the same item.
                                                        AppChange.Save();
                                                        AppChange.Close(Outlook.OlInspectorClose.olSave);
                                                    }

                                                }
                                                catch (Exception exSocalID) { log_debug.WriteLine("Exceptions eAppt.Copy()2 ->" + exSocalID.Message + "->" + exSocalID.Source); u.escreve("Exceptions eAppt.Copy()2 ->" + exSocalID.Message + "->" + exSocalID.Source); }
                                            }
                                        }
                                    }
                                    // Sends the item's current state to the server for the
                                    // assistant, after any exceptions above have been split off.
                                    bd.updateAppointmentByUser(assistente, AppChange);
                                    
                                }
                                catch (Exception e)
                                { log_debug.WriteLine(e.Message); u.escreve(e.Message); }
                                #endregion
                            }
                            else
                            {
                                // del is raised around the rebuild, so the delete and the recreate
                                // below are not handled as user edits.
                                System.Threading.Interlocked.Increment(ref del);
                                //Apagar e criar tudo de novo e nao deixar calarme e sem reminder............
                                DataTable dsApp = bd.getAppointmentsByCalId(cal_id);
                                // Columns of the row returned by bd.getAppointmentsByCalId, as
                                // used here: 0 id, 4 and 5 date and time, 6 and 7 modification
                                // date and time, 8 duration, 9 priority, 10 type, 11 access, 12
                                // name, 13 description.
                                cal_id = (int)dsApp.Rows[0].ItemArray.GetValue(0);
                                int cal_date = (int)dsApp.Rows[0].ItemArray.GetValue(4);
                                int cal_time = (int)dsApp.Rows[0].ItemArray.GetValue(5);
                                int cal_mod_date = (int)dsApp.Rows[0].ItemArray.GetValue(6);
                                int cal_mod_time = (int)dsApp.Rows[0].ItemArray.GetValue(7);
                                int cal_duration = (int)dsApp.Rows[0].ItemArray.GetValue(8);
                                int cal_pri = (int)dsApp.Rows[0].ItemArray.GetValue(9);
                                string cal_type = dsApp.Rows[0].ItemArray.GetValue(10).ToString();
                                string cal_access = dsApp.Rows[0].ItemArray.GetValue(11).ToString();
                                string name = dsApp.Rows[0].ItemArray.GetValue(12).ToString();
                                string description = dsApp.Rows[0].ItemArray.GetValue(13).ToString();
                                // Location stays empty when bd.getLocationByCal_id returns no row;
                                // otherwise it is taken from column 2.
                                string location ="";
                                DataTable dtLocation = bd.getLocationByCal_id(cal_id);
                                if (dtLocation.Rows.Count > 0) { location = (string)dtLocation.Rows[0].ItemArray.GetValue(2); }
                                // All the related tables are read before the item is deleted, so
                                // the copy can be rebuilt from them.
                                DataTable dsRecurrent = bd.getRecurrentByCal_id(cal_id);
                                DataTable dsRecurrentExceptions = bd.getRecurrentExceptionsByCal_id(cal_id);
                                DataTable dsReminder = bd.getReminderByCal_id(cal_id);
                                DataTable dsCategory = bd.getCategoriesByCal_idUser(cal_id, assistente);
                                DataTable dsParticipantes = bd.getParticipantesByCal_id(cal_id);
                                // The calid is cleared and saved before the delete, so a search by
                                // calid no longer matches the old item.
                                AppChange.UserProperties["calid"].Value = 0;
                                AppChange.Save();
                                AppChange.Delete();
                                // The login's own status on the entry comes from column 2, and is
                                // left empty unless there is exactly one row.
                                DataTable dtE = bd.getEntryUserByCal_id(cal_id, login);
                                string cal_status;
                                if (dtE.Rows.Count == 1) { cal_status = dtE.Rows[0].ItemArray.GetValue(2).ToString(); }
                                else { cal_status = ""; }
                                // The organiser passed in is the entry's creator read above, and
                                // the rebuilt item lands in the folder named by assistente and
                                // permi.
                                this.createAppointmentsInOutlookObject(assistente, cal_id, calby, cal_status, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_pri, cal_type, cal_access, name, description, location, dsRecurrent, dsRecurrentExceptions, dsReminder, dsCategory, dsParticipantes);
                                u.escreve("Does not have permissions to modify this appointment!!!");
                                // The decrement is reached only when every step above succeeded.
                                System.Threading.Interlocked.Decrement(ref del);
                            }
                            #endregion
                        }
                        AppChange = null;
                    }
                    catch (Exception ex)
                    {
                        log_debug.WriteLine("erro ItemChange_: " + ex.Message + " --> " + ex.Source.ToString() + " --> " + ex.InnerException);
                        // The add-in's own saves (del not zero), such as a copy whose calid was
                        // cleared before its delete, fail the lookups above and are only logged.
                        if (del == 0) { u.escreve("erro ItemChange_: " + ex.Message + " --> " + ex.Source.ToString() + " --> " + ex.InnerException); }
                    }
                    #endregion
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception ex) {
                log_debug.WriteLine("erro ItemChange" + ex.Message + " exItemChange.Source: " + ex.Source.ToString() + " --> " + ex.InnerException);
                u.escreve("erro ItemChange" + ex.Message + " exItemChange.Source: " + ex.Source.ToString() + " --> " + ex.InnerException);
            }
            C = null;
        }

        /// <summary>
        /// ItemRemove gives no item, so the handler compares the count recorded for the folder
        /// shown in the explorer with its live count, and treats the newest items in Deleted Items
        /// as the removed ones. Each is then deleted on the server or restored, depending on
        /// permission.
        /// </summary>
        private void myOlItems_ItemRemove()
        {
            #region ItemRemove
            try
            {
                //caso que remove o appointment na base de dados logo aqui nao consegue otter a pasta
                //otter as appointments por data e depois passar o calendario a forçar parar o erro
                //nao deixar apagar
                if (logonOk)
                {
                // This local shadows the field of the same name.
                int folderitens = 0;
                string login = u.getLoginHKCU();
                DataTable dtAssistants = bd.getAssistente(login);
                int i;
                // Searches the add-in folders for the one with the explorer's current folder name,
                // and takes the count stored for it; a failed comparison in any pass is ignored.
                for (i = 0; i <= dtAssistants.Rows.Count; i++)
                {
                    try {
                        if (myMAPIFolders[i].Name.Equals(this.explorer.CurrentFolder.Name))
                        {
                            folderitens = itensCount[i];
                            break;
                        }
                    }
                    catch { }
                }

                // For example, a stored count of 10 and a live count of 9 give aux = 1, so one
                // removed item is looked for; a count that stayed the same or rose gives no work.
                int aux = folderitens - numFolderItems();
                // Removals made by the add-in itself, while del is raised, do nothing here.
                if (del == 0 && aux > 0)
                {
                    log_debug.WriteLine("-------------------myOlItems_ItemRemove-------------------");
                    //verificar qual o calendario que restaura
                    string strF = explorer.CurrentFolder.Name;
                    // The assistant is the text between the first two spaces of the name of the
                    // folder shown in the explorer, as in the other handlers.
                    int I_indexspace1 = strF.IndexOf(" ", 0);
                    int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
                    string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                    u.setAssistenteHKCU(strAssistant); //validar a primeira vez, caso tenha um assistente q tem um erro de deixar de o ser, entao aqui o assistente é o propria calendario e da erro
                    string assistente = u.getAssistenteHKCU();
                    setpermi();
                    //linha para criar NameSpace com profile
                    Outlook.Application olApp = this.applicationObject as Outlook.Application;
                    // The default Deleted Items folder of this namespace is where the removed
                    // appointment is looked for.
                    Outlook.NameSpace session = olApp.GetNamespace("MAPI");
                    session.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
                    Outlook.MAPIFolder oFolder = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems);
                    // Counted once here; the loop below uses aux, not this count.
                    int itens = oFolder.Items.Count;
                    #region ciclo para apagar
                    ///s por aux porque basta apagar 1 para os outros seguirem caso seja recorrente. colocar 
                    Outlook.AppointmentItem AppRemoveC;
                    // Runs once for each removed item, newest first.
                    for (int i2 = 1; i2 <= aux; i2++)
                    {
                        // Each pass below ends by deleting the item it took, so the next GetLast
                        // returns the next most recent one in Deleted Items.
                        AppRemoveC = (Outlook.AppointmentItem)oFolder.Items.GetLast();
                        int date = u.retornaData(AppRemoveC.Start);
                        int time = u.retornaTime(AppRemoveC.Start);
                        #region allday evento do outlook
                        if (AppRemoveC.AllDayEvent) { time = -1; }
                        #endregion
                        // An item without calid throws here and ends the whole handler in the
                        // catch, so the remaining removed items are not handled.
                        int cal_id = Convert.ToInt32(AppRemoveC.UserProperties["calid"].Value);
                        //ir ver qual o cal_status porque pode-se apagar só o organizador
                        DataTable dtcalstat;
                        string calstatus, sqlst;
                        // Status and creator are read exactly as in myOlItems_ItemChange, and the
                        // same permission rule decides.
                        sqlst = "select cal_status from webcal_entry_user where cal_login= '" + assistente.Replace("'", "''") + "' and cal_id= " + cal_id + ";";
                        dtcalstat = bd.askDataSet(sqlst);
                        calstatus = dtcalstat.Rows[0].ItemArray.GetValue(0).ToString().TrimEnd(null);
                        //ir ver o cal_create_by na webcal_entry para ver quem é que criou o event
                        DataTable dtcalby;
                        string calby, sqlby;
                        sqlby = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                        dtcalby = bd.askDataSet(sqlby);
                        calby = dtcalby.Rows[0].ItemArray.GetValue(0).ToString().TrimEnd(null);
                        #region verificar ppermissoes
                        if ((permi.Equals("WALL") && calstatus.Equals("O")) || (permi.Equals("WOWN") && calby.Equals(login)))
                        {
                            // A permitted removal is applied on the server first, then the item is
                            // also removed from Deleted Items.
                            bd.deleteAppointmentByUser(assistente, AppRemoveC);
                            AppRemoveC.Delete();
                        }
                        else
                        {
                            // A refused removal is undone: the appointment is rebuilt in the
                            // assistant's folder from the server row, then the deleted copy is
                            // removed.
                            DataTable dsApp = bd.getAppointmentsByCalId(cal_id);
                            cal_id = (int)dsApp.Rows[0].ItemArray.GetValue(0);
                            string cal_create_by = dsApp.Rows[0].ItemArray.GetValue(3).ToString();
                            int cal_date = (int)dsApp.Rows[0].ItemArray.GetValue(4);
                            int cal_time = (int)dsApp.Rows[0].ItemArray.GetValue(5);
                            int cal_mod_date = (int)dsApp.Rows[0].ItemArray.GetValue(6);
                            int cal_mod_time = (int)dsApp.Rows[0].ItemArray.GetValue(7);
                            int cal_duration = (int)dsApp.Rows[0].ItemArray.GetValue(8);
                            int cal_pri = (int)dsApp.Rows[0].ItemArray.GetValue(9);
                            string cal_type = dsApp.Rows[0].ItemArray.GetValue(10).ToString();
                            string cal_access = dsApp.Rows[0].ItemArray.GetValue(11).ToString();
                            string name = dsApp.Rows[0].ItemArray.GetValue(12).ToString();
                            string description = dsApp.Rows[0].ItemArray.GetValue(13).ToString();
                            string location = "";
                            DataTable dtLocation = bd.getLocationByCal_id(cal_id);
                            if (dtLocation.Rows.Count > 0) { location = (string)dtLocation.Rows[0].ItemArray.GetValue(2); }
                            DataTable dsRecurrent = bd.getRecurrentByCal_id(cal_id);
                            DataTable dsRecurrentExceptions = bd.getRecurrentExceptionsByCal_id(cal_id);
                            DataTable dsReminder = bd.getReminderByCal_id(cal_id);
                            DataTable dsCategory = bd.getCategoriesByCal_idUser(cal_id, assistente);
                            DataTable dsParticipantes = bd.getParticipantesByCal_id(cal_id);
                            DataTable dtE = bd.getEntryUserByCal_id(cal_id, login);
                            string cal_status;
                            if (dtE.Rows.Count == 1) { cal_status = dtE.Rows[0].ItemArray.GetValue(2).ToString(); }
                            else { cal_status = ""; }
                            this.createAppointmentsInOutlookObject(assistente, cal_id, cal_create_by, cal_status, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_pri, cal_type, cal_access, name, description, location, dsRecurrent, dsRecurrentExceptions, dsReminder, dsCategory, dsParticipantes);
                            AppRemoveC.Delete();
                            u.escreve("Does not have permissions to erase this appointment!!!");
                        }
                        #endregion
                    }
                    #endregion
                    // The stored counts are refreshed, so the next removal is measured from the
                    // count after this one.
                    getFolderItems();
                    // Logs off the namespace that was logged on above.
                    session.Logoff();
                    olApp = null;
                    session = null;
                    oFolder = null;
                    AppRemoveC = null;
                }
                }
                else
                {
                    log_debug.WriteLine("Configure TalbeNex Settings");
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception ex)
            {
                log_debug.WriteLine("erro ItemRemove: " + ex.Message + " exItemRemove.Source: " + ex.Source.ToString() + " --> " + ex.InnerException);
                u.escreve("erro ItemRemove: " + ex.Message + " exItemRemove.Source: " + ex.Source.ToString() + " --> " + ex.InnerException);
            }
            #endregion
        }

        /// <summary>
        /// Write handler for an open appointment: with permission "READ" it cancels the save and
        /// shows a message, and otherwise lets the save go ahead unchanged.
        /// </summary>
        private void AppointmentItem_Write(ref bool cancel)
        {
            u.escreve("Item_Write");
            if (logonOk)
            {
            // The assistant comes from the folder shown in the explorer, not from the item; a name
            // without two spaces leaves the stored assistant as it was.
            string strF = explorer.CurrentFolder.Name;
            int I_indexspace1 = strF.IndexOf(" ", 0);
            int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
            if (I_indexspace1 != -1 && I_indexspace2 != -1)
            {
                string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                u.setAssistenteHKCU(strAssistant); //validar a primeira vez, caso tenha um assistente q tem um erro de deixar de o ser, entao aqui o assistente é o propria calendario e da erro
            }
            string assistente = u.getAssistenteHKCU();
            string login = u.getLoginHKCU();
            setpermi();
            //mudar ocorrencias
            if (permi.Equals("READ"))
            {
                // Setting cancel to true stops Outlook from saving the item.
                cancel = true;
                u.escreve("Does not have permissions to modify!!");
            }
            }
            else
            {
                u.escreve("Configure TalbeNex Settings");
            }
            u.escreve("fim Item_Write");
        }
        /// <summary>
        /// Open and Send only write two messages through u and leave cancel as it is.
        /// </summary>
        private void AppointmentItem_Open(ref bool cancel)
        {
            u.escreve("Item_Open");
            u.escreve("fim Item_Open");
        }
        private void AppointmentItem_Send(ref bool cancel)
        {
            u.escreve("Item_Send");
            u.escreve("fim Item_Send");
        }

        //-------------------------------métodos de sincronia------------------------------------------   
        /// <summary>
        /// Sincroniza entre os dois calendarios
        /// </summary>
        private void sincroTotal()
        {
            // Expects the assistant to be already stored and permi set for it, as the callers do
            // just before.
            log_debug.WriteLine("-------------------sincroTotal-------------------");
            // Without a connection, neither direction runs, and only the settings message is
            // shown.
            if (logonOk)
            {
            string assistente = u.getAssistenteHKCU();
            string login = u.getLoginHKCU();
            // The saved sync time for the login, written by bd.setNowDataSincroByUser at the end
            // of each full run.
            DataTable dtSincrodate = bd.getSincrodateByUser(login);
            DateTime dt = bd.datetimePostgreSQL();
            // Default start: 30*espacotempo days before the server's clock; for example,
            // espacotempo 1 and a server time of 10 March give 8 February.
            TimeSpan tsgd = new TimeSpan(30 * espacotempo, 0, 0, 0, 0);
            DateTime dtgestao = dt.Subtract(tsgd);
            // The saved time replaces the default only when one exists and the folders were
            // already built for this login, so the first run after a start or a login change
            // always covers the full window.
            if (dtSincrodate.Rows.Count > 0 && login == loginC)//verificar se a carregar as pastas pela primeira vez
            {
                // Columns 1 and 2 of the row are a date and a time as integers, turned back into a
                // DateTime by u.parseData.
                int cal_mod_date = Convert.ToInt32(dtSincrodate.Rows[0].ItemArray.GetValue(1).ToString());
                int cal_mod_time = Convert.ToInt32(dtSincrodate.Rows[0].ItemArray.GetValue(2).ToString());
                dtgestao = u.parseData(cal_mod_date, cal_mod_time);
            }
            #region sincGO erros
            // Server to Outlook runs first, so the items it creates already carry a calid when
            // Outlook to server runs, and are not sent back as new entries.
            try
            {
                sincroGestorParaOutlook(dtgestao);
            }
            catch (Exception exsincGO)
            {
                log_debug.WriteLine("erro sincrototal exsincGO: " + exsincGO.Message + "-->" + exsincGO.Source.ToString());
                u.escreve("erro sincrototal exsincGO: " + exsincGO.Message + "-->" + exsincGO.Source.ToString());
            }
            #endregion
            // Each direction has its own try, so a failure going one way still lets the other
            // direction run.
            try
            {
                sincroOutlookParaGestor(dtgestao);
            }
            catch (Exception exsincOG)
            {
                log_debug.WriteLine("erro sincrototal exsincOG: " + exsincOG.Message + "-->" + exsincOG.Source.ToString());
                u.escreve("erro sincrototal exsincOG: " + exsincOG.Message + "-->" + exsincOG.Source.ToString());
            }
            }
            else
            {
                log_debug.WriteLine("Configure TalbeNex Settings");
                u.escreve("Configure TalbeNex Settings");
            }
            log_debug.WriteLine("-------------------Fim_sincroTotal-------------------");
        }

        /// <summary>
        /// Apaga todas as appointments do calendario do assistente no Outlook
        /// </summary>
        private void deleteAllAppointmentsInOutlook()
        {
            // Deletes every item in the current assistant's folder, which is found by assistente
            // and permi, so setpermi must have run for the same assistant.
            Outlook.Application olApp = this.applicationObject as Outlook.Application;
            Outlook.NameSpace session = olApp.GetNamespace("MAPI");
            session.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
            Outlook.MAPIFolder oFolder = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            string assistente = u.getAssistenteHKCU();
            oFolder = (Outlook.MAPIFolder)oFolder.Parent;
            // This assignment decides the folder; a missing name throws here and the caller
            // catches it.
            oFolder = this.MAPIRoot.Folders["Calendar_iPC " + assistente + " " + permi];
            Outlook.Items items = oFolder.Items;
            int itemsNum = items.Count;
            // Deletes from the last index down, because each delete moves the later items down by
            // one, and a forward loop would skip every other item.
            for (int i = itemsNum; i >= 1; i--)
            {
                ((Outlook.AppointmentItem)items[i]).Delete();
            }
            items = oFolder.Items;
            items = null;
            oFolder = null;
            olApp = null;
            session.Logoff();
            session = null;
        }

        /// <summary>
        /// sincroniza do gestorCalendarios para o outlook
        /// </summary>
        /// <param name="dataSincro"></param>
        private void sincroGestorParaOutlook(DateTime dataSincro)
        {
            // Writes every server row changed since dataSincro into the current assistant's
            // folder, creating or updating one Outlook item per row; errors go to the caller.
            log_debug.WriteLine("-------------------sincroGestorParaOutlook-------------------");
            // The cut-off is split into the same date and time integers the rows carry, so the two
            // can be compared directly.
            int date = u.retornaData(dataSincro);
            int time = u.retornaTime(dataSincro);
            string assistente = u.getAssistenteHKCU();
            string login = u.getLoginHKCU();
            // Rows that bd.getAllAppointmentsByUser returns for the assistant and the cut-off
            // date; the exact cut-off, time included, is checked row by row below.
            DataTable dsApps = bd.getAllAppointmentsByUser(assistente, date);
            //fazer uma barr de progressaoda sincronia c class
            pBarForm = new ProgressBarForm();
            // The progress bar is shown only for more than five rows; every later use and disposal
            // of the form repeats the same test.
            if (dsApps.Rows.Count > 5)
            {
                pBarForm.pBar.Visible = true;
                pBarForm.pBar.Minimum = 1;
                // Minimum 1 and step 1; the bar moves only for rows that get written, so it can
                // stop short of full.
                pBarForm.pBar.Maximum = dsApps.Rows.Count;
                pBarForm.pBar.Value = 1;
                pBarForm.pBar.Step = 1;
                pBarForm.pBar.Name = "Synchronization in progress";
                pBarForm.pBar.SetBounds(40, 56, 208, 10);
                pBarForm.Show();
                pBarForm.pBar.Show();
            }
            try
            {
                // Same column positions as the row read in myOlItems_ItemChange: 0 id, 3 creator,
                // 4 and 5 date and time, 6 and 7 modification date and time, 8 duration, 9
                // priority, 10 type, 11 access, 12 name, 13 description.
                for (int r = 0; r < dsApps.Rows.Count; r++)
                {
                    int cal_id = (int)dsApps.Rows[r].ItemArray.GetValue(0);
                    string cal_create_by = dsApps.Rows[r].ItemArray.GetValue(3).ToString();
                    int cal_date = (int)dsApps.Rows[r].ItemArray.GetValue(4);
                    int cal_time = (int)dsApps.Rows[r].ItemArray.GetValue(5);
                    int cal_mod_date = (int)dsApps.Rows[r].ItemArray.GetValue(6);
                    int cal_mod_time = (int)dsApps.Rows[r].ItemArray.GetValue(7);
                    int cal_duration = (int)dsApps.Rows[r].ItemArray.GetValue(8);
                    int cal_pri = (int)dsApps.Rows[r].ItemArray.GetValue(9);
                    string cal_type = dsApps.Rows[r].ItemArray.GetValue(10).ToString();
                    string cal_access = dsApps.Rows[r].ItemArray.GetValue(11).ToString();
                    string name = dsApps.Rows[r].ItemArray.GetValue(12).ToString();
                    string description = dsApps.Rows[r].ItemArray.GetValue(13).ToString();
                    //verificar se apdtedatetime > dataSincro
                    if ((cal_mod_date > date) || ((cal_mod_date == date) && (cal_mod_time > time)))
                    {
                        // Compare date first, then time: with a cut-off of date 100 and time 50, a
                        // row modified at (101, 0) or (100, 60) is written, while a row at (100,
                        // 50) is skipped.
                        string location = "";
                        DataTable dtLocation = bd.getLocationByCal_id(cal_id);
                        if (dtLocation.Rows.Count > 0) { location = (string)dtLocation.Rows[0].ItemArray.GetValue(2); }
                        DataTable dsRecurrent = bd.getRecurrentByCal_id(cal_id);
                        DataTable dsRecurrentExceptions = bd.getRecurrentExceptionsByCal_id(cal_id);
                        DataTable dsReminder = bd.getReminderByCal_id(cal_id);
                        DataTable dsCategory = bd.getCategoriesByCal_idUser(cal_id, assistente);
                        DataTable dsParticipantes = bd.getParticipantesByCal_id(cal_id);
                        // Rows where the assistant has no entry of its own are read but never
                        // written to Outlook.
                        DataTable dtE = bd.getEntryUserByCal_id(cal_id, assistente);
                        // The matching Outlook item is found by calid in the assistant's folder;
                        // no match, or any failure in the lookup, leads to a new item being
                        // created.
                        Outlook.AppointmentItem Appointment = null;
                        try
                        {
                            Appointment = this.getAppointmentByCalid(cal_id);
                        }
                        catch (Exception) { Appointment = null; }
                        if (dtE.Rows.Count > 0)
                        {
                            // The status stored on the item is the login's own status on the
                            // entry, not the assistant's, and is left empty unless there is
                            // exactly one row.
                            DataTable dsE = bd.getEntryUserByCal_id(cal_id, login);
                            string cal_status;
                            if (dsE.Rows.Count == 1) { cal_status = dsE.Rows[0].ItemArray.GetValue(2).ToString(); }
                            else { cal_status = ""; }
                            // A row with no matching Outlook item is created, and one that already
                            // has an item is updated in place or rebuilt.
                            if (Appointment == null)
                            {
                                if (dsApps.Rows.Count > 5)
                                {
                                    pBarForm.BringToFront();
                                    pBarForm.pBar.PerformStep();
                                }
                                createAppointmentsInOutlookObject(assistente, cal_id, cal_create_by, cal_status, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_pri, cal_type, cal_access, name, description, location, dsRecurrent, dsRecurrentExceptions, dsReminder, dsCategory, dsParticipantes);
                            }
                            else
                            {
                                //modificar o add
                                if (dsApps.Rows.Count > 5)
                                {
                                    pBarForm.BringToFront();
                                    pBarForm.pBar.PerformStep();
                                }
                                //checkar se eh recorrente, se tiver apagar e criar de novo senao da erro porque esta recorrente
                                if (dsRecurrent.Rows.Count > 0)
                                {
                                    // A recurring item is rebuilt rather than updated; its calid
                                    // is cleared and saved first, so nothing can still find the
                                    // old copy by calid once the new one exists.
                                    Appointment.UserProperties["calid"].Value = 0;
                                    Appointment.Save();
                                    Appointment.Delete();
                                    createAppointmentsInOutlookObject(assistente, cal_id, cal_create_by, cal_status, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_pri, cal_type, cal_access, name, description, location, dsRecurrent, dsRecurrentExceptions, dsReminder, dsCategory, dsParticipantes);
                                }
                                else
                                {
                                    // A single appointment is updated in place and keeps its
                                    // EntryID.
                                    updateAppointmentsInOutlookObject(Appointment, assistente, cal_create_by, cal_status, cal_date, cal_time, cal_mod_date, cal_mod_time, cal_duration, cal_pri, cal_type, cal_access, name, description, location, dsRecurrent, dsRecurrentExceptions, dsReminder, dsCategory, dsParticipantes);
                                }
                            }
                        }
                        Appointment = null;
                        dsRecurrent = null;
                        dsRecurrentExceptions = null;
                        dsReminder = null;
                        dsCategory = null;
                        dsParticipantes = null;
                    }
                }
                // The form is disposed only when it was shown, and the field is cleared in both
                // cases.
                if (dsApps.Rows.Count > 5)
                {
                    pBarForm.pBar.Dispose();
                    pBarForm.Dispose();
                }
                pBarForm = null;
            }
            catch
            {
                // The failure path disposes the form the same way as the normal path before the
                // exception is thrown again.
                if (dsApps.Rows.Count > 5)
                {
                    pBarForm.pBar.Dispose();
                    pBarForm.Dispose();
                }
                log_debug.WriteLine("-------------------try_erro_sincroGestorParaOutlook-------------------");
                pBarForm = null;
                // The caller shows the error, so a failed sync is not taken for a finished one.
                throw;
            }
            log_debug.WriteLine("-------------------fim_sincroGestorParaOutlook-------------------");

        }

        /// <summary>
        /// sincroniza do outlook para o gestorCalendarios
        /// </summary>
        /// <param name="dataSincro"></param>
        private void sincroOutlookParaGestor(DateTime dataSincro)
        {
            // Reads the current assistant's folder from the newest index down. An item with a
            // calid is deleted when the assistant no longer has that entry on the server. An item
            // without a calid is inserted when permitted and created after the cut-off, and
            // deleted when the permission allows no writes.
            log_debug.WriteLine("-------------------sincroOutlookParaGestor-------------------");
            // Unlike the server-to-Outlook direction, any failure here is caught and logged inside
            // the method, so sincroTotal never sees it.
            try
            {
                string assistente = u.getAssistenteHKCU();
                string login = u.getLoginHKCU();
                //linha para criar NameSpace com profile
                Outlook.NameSpace Mapi = myOlApp.GetNamespace("MAPI");
                // The namespace is logged on here and logged off again at the end of the try.
                Mapi.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
                Outlook.MAPIFolder oFolder = Mapi.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                oFolder = (Outlook.MAPIFolder)oFolder.Parent;
                // The folder is found by assistant and permi, so the permission in force decides
                // which folder is read.
                oFolder = this.MAPIRoot.Folders["Calendar_iPC " + assistente + " " + permi];
                Outlook.Items items = oFolder.Items;
                int itemsNum = items.Count;
                int date = u.retornaData(dataSincro);
                int time = u.retornaTime(dataSincro);
                Outlook.AppointmentItem oAppItem;
                // tsdif is the server clock minus the local clock, and adding it to a local
                // creation time puts that time on the server's clock. For example, with the server
                // two minutes ahead, an item created at 10:00 local time is compared as 10:02.
                DateTime dtnowSQL = bd.datetimePostgreSQL();
                DateTime dtnow = DateTime.Now;
                TimeSpan tsdif = dtnowSQL - dtnow;
                DateTime dtcorrigida = dtnow.Add(tsdif);
                // Counts down from the last index, so deleting the current item does not move any
                // item still to be visited.
                for (int i = itemsNum; i >= 1; i--)
                {
                    oAppItem = (Outlook.AppointmentItem)items[i];
                    u.retornaData(oAppItem.CreationTime);
                    u.retornaTime(oAppItem.CreationTime);
                    Outlook.UserProperties userProps = oAppItem.UserProperties;
                    // Find returns null when the item has no numeric calid property, which marks
                    // it as created in Outlook rather than by the sync.
                    Outlook.UserProperty userProp = userProps.Find("calid", Outlook.OlUserPropertyType.olNumber);
                    #region verificar se ja existe
                    if ((userProp != null))
                    {
                        //verificar se ja esta apagado ou nao
                        int cal_id = Convert.ToInt32(oAppItem.UserProperties["calid"].Value);
                        // An entry the assistant no longer holds on the server has its Outlook
                        // copy deleted.
                        DataTable dtE = bd.getEntryUserByCal_id(cal_id, assistente);
                        if (dtE.Rows.Count == 0)
                        { oAppItem.Delete(); }
                        else
                        {
                            //se existe procura saber de a data de modificacao é maior ou nao que a data de sincro
                            string calstatus = dtE.Rows[0].ItemArray.GetValue(2).ToString();
                            DateTime dtmodif = (DateTime)oAppItem.UserProperties["LastModification"].Value;
                            DataTable dt = bd.getAppointmentsByCalId(cal_id);
                            string calby = dt.Rows[0].ItemArray.GetValue(3).ToString();
                            //se a data de modificacao e maior, e a permissao organiz faz update, se for writealarm tb, se status for a, w ou r nao faz e apaga
                            if (dtmodif >= dataSincro && !((permi.Equals("WALL") && calstatus.Equals("O"))) && (permi.Equals("WOWN") && calby.Equals(login)))
                            {
                                //faz nada porque nao foi modificado
                            }
                        }
                    }
                    #endregion
                    #region verificar se eh para criar
                    else if (permi.Equals("WALL") || permi.Equals("WOWN"))
                    {
                        // An item without calid is inserted only when its creation time, moved
                        // onto the server clock, is after the cut-off, so items created before the
                        // last sync are not inserted a second time.
                        if ((u.retornaData(oAppItem.CreationTime.Add(tsdif)) > date) || (u.retornaData(oAppItem.CreationTime.Add(tsdif)) == date && u.retornaTime(oAppItem.CreationTime.Add(tsdif)) > time))
                        { bd.insertAppointmentByUser(assistente, oAppItem); }
                    }
                    #endregion
                    else
                    {
                        // An item without calid in a calendar where the permission allows no
                        // writes is deleted.
                        oAppItem.Delete();
                    }
                    userProps = null;
                    userProp = null;
                }
                //libertar recursos
                oAppItem = null;
                // After the loop, no new work is read from items; the references are simply
                // released and the namespace logged off.
                items = oFolder.Items;
                Mapi.Logoff();
                oFolder = null;
                Mapi = null;
                items = null;
            }
            catch (Exception ex)
            {   log_debug.WriteLine("erro in sincOG: " + ex.Message + "->" + ex.Source.ToString() +"->"+ ex.ToString());
                u.escreve("erro in sincOG: " + ex.Message + "->" + ex.Source.ToString()+ "->"+ex.ToString());}
            log_debug.WriteLine("-------------------fim_sincroOutlookParaGestor-------------------");
        }

        /// <summary>
        /// Método para criar Appointments 
        /// </summary>
        private void createAppointmentsInOutlookObject(string user, int cal_id, string cal_create_by, string cal_status, int date, int time, int mod_date, int mod_time, int duration, int priority, string type, string access, string name, string discription, string location, DataTable dtRecurrent, DataTable dtRecurrentExceptions, DataTable dtReminder, DataTable dtCategory, DataTable dtParticipantes)
        {
            // Builds one Outlook item from a server row and its related tables in the folder named
            // by user and permi, and writes calid, calcreateby, CalStatus and LastModification as
            // user properties; any failure is logged with the cal_id and the item is skipped.
            log_debug.WriteLine("-------------------createAppointmentsInOutlookObject-------------------");
            try
            {
                Outlook.Application olApp = this.applicationObject as Outlook.Application;
                Outlook.NameSpace session = olApp.GetNamespace("MAPI");
                session.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
                Outlook.MAPIFolder calendarF = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                Outlook.Items items = calendarF.Items;
                Outlook.MAPIFolder oFolder = (Outlook.MAPIFolder)calendarF.Parent;
                oFolder = oFolder.Folders["Calendar_iPC " + user + " " + permi];
                // This lookup under MAPIRoot decides the target folder; the Parent-based lookup
                // just before it is overwritten.
                oFolder = this.MAPIRoot.Folders["Calendar_iPC " + user + " " + permi];

                // The item is created in the target folder straight away, so it raises that
                // folder's ItemAdd, where it is ignored because del is raised or because it
                // carries a calid.
                Outlook.AppointmentItem oAppItem = (Outlook.AppointmentItem)oFolder.Items.Add(Outlook.OlItemType.olAppointmentItem);
                oAppItem.Subject = name;
                oAppItem.Body = discription;
                oAppItem.Location = location;
                DateTime dt = u.parseData(date, time);
                oAppItem.Start = dt;
                // calid is what getAppointmentByCalid filters on and what the item handlers look
                // up on the server; LastModification is what sincroOutlookParaGestor reads as the
                // item's last change.
                oAppItem.UserProperties.Add("calid", Outlook.OlUserPropertyType.olNumber, Type.Missing, Type.Missing);
                oAppItem.UserProperties["calid"].Value = cal_id;
                oAppItem.UserProperties.Add("calcreateby", Outlook.OlUserPropertyType.olText, Type.Missing, Type.Missing);
                oAppItem.UserProperties["calcreateby"].Value = cal_create_by;
                oAppItem.UserProperties.Add("CalStatus", Outlook.OlUserPropertyType.olText, Type.Missing, Type.Missing);
                oAppItem.UserProperties["CalStatus"].Value = cal_status;
                oAppItem.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, Type.Missing, Type.Missing);
                oAppItem.UserProperties["LastModification"].Value = u.parseData(mod_date, mod_time);
                // ResponseRequested false keeps Outlook from asking attendees to reply; it is set
                // again just before the final save.
                oAppItem.ResponseRequested = false;
                // Only access "R" maps to Private; any other value leaves the default sensitivity.
                if (access.Equals("R"))
                {
                    oAppItem.Sensitivity = Outlook.OlSensitivity.olPrivate;
                }
                // Column 5 of the first reminder row holds the minutes before the start; with no
                // reminder row, any reminder is switched off.
                if (dtReminder.Rows.Count > 0)
                {
                    oAppItem.ReminderSet = true;
                    int reminder = Convert.ToInt32(dtReminder.Rows[0].ItemArray.GetValue(5).ToString());
                    oAppItem.ReminderMinutesBeforeStart = reminder;
                }
                else { oAppItem.ReminderSet = false; }
                // Only the first category row is used, with its text taken from column 2.
                if (dtCategory.Rows.Count > 0)
                {
                    oAppItem.Categories = dtCategory.Rows[0].ItemArray.GetValue(2).ToString();
                }
                oAppItem.IsOnlineMeeting = false;
                //prioridade outlook tem apenas 3 valores que sao low, normal e high e sistema apenas 1...3
                switch (priority)
                {
                    case 1: oAppItem.Importance = Outlook.OlImportance.olImportanceLow; break;
                    case 2: oAppItem.Importance = Outlook.OlImportance.olImportanceNormal; break;
                    case 3: oAppItem.Importance = Outlook.OlImportance.olImportanceHigh; break;
                }
                //ver se é organizador ou nao
                string participantes = "";
                // These collect the attendee list and the organiser's display name while the
                // participants are read.
                string nparticip = "";
                string organizador = "";
                //marcar como invite
                if (dtParticipantes.Rows.Count > 1)
                {
                    // More than one participant turns the item into a meeting; a single
                    // participant leaves it a plain appointment.
                    oAppItem.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                }
                // For each participant, its status on the entry is read and its display name is
                // added to a list separated by ";", for example "Ana;Rui;".
                for (int s = 0; s < dtParticipantes.Rows.Count; s++)
                {
                    nparticip = dtParticipantes.Rows[s].ItemArray.GetValue(0).ToString();
                    DataTable dsStatus;
                    dsStatus = bd.getCalSatusByCal_idAndUser(cal_id, nparticip);
                    // bd.getNameByUserInIPBox is called twice per participant, once here and once
                    // on the next line, for the same value.
                    string nome = bd.getNameByUserInIPBox(nparticip).ToString();
                    participantes = participantes + bd.getNameByUserInIPBox(nparticip).ToString() + ";";
                    // Status "O" marks the organiser, whose name is later written into the
                    // Organizer property; the other statuses change nothing.
                    switch (dsStatus.Rows[0].ItemArray.GetValue(0).ToString())
                    {
                        case "A": break;
                        case "W": break;
                        case "O": try { organizador = nome; } catch (Exception eo) { u.escreve("Organizer :" + eo.Message); } break;
                        case "R": break;
                    }
                }

                // Setting RequiredAttendees replaces any earlier list; ResolveAll then matches the
                // names against the address books.
                oAppItem.RequiredAttendees = participantes;
                oAppItem.Recipients.ResolveAll();
                //recorrencias
                if (dtRecurrent.Rows.Count > 0)
                {
                    // From here on the item is recurring; column 1 of the recurrence row names the
                    // pattern type.
                    Outlook.RecurrencePattern recPattern = oAppItem.GetRecurrencePattern();
                    switch (dtRecurrent.Rows[0].ItemArray.GetValue(1).ToString())
                    {
                        case "daily": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursDaily; break;
                        case "weekly":
                            recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
                            // Seven flags, Sunday first, where 'y' marks a day included. For
                            // example, "nynynnn" gives Monday and Wednesday. The Sunday test
                            // sets the mask afresh, so the start's own day is dropped when its
                            // flag is not set, and the later tests add their day to it.
                            string strRecweek = dtRecurrent.Rows[0].ItemArray.GetValue(4).ToString();
                            int p1 = strRecweek.ToCharArray()[0].CompareTo('y');
                            int p2 = strRecweek.ToCharArray()[1].CompareTo('y');
                            int p3 = strRecweek.ToCharArray()[2].CompareTo('y');
                            int p4 = strRecweek.ToCharArray()[3].CompareTo('y');
                            int p5 = strRecweek.ToCharArray()[4].CompareTo('y');
                            int p6 = strRecweek.ToCharArray()[5].CompareTo('y');
                            int p7 = strRecweek.ToCharArray()[6].CompareTo('y');
                            // With the flag string "ynnnnny" the mask is Sunday | Saturday; with
                            // "nnnnnnn" it stays 0.
                            recPattern.DayOfWeekMask = (p1 == 0) ? Outlook.OlDaysOfWeek.olSunday : 0;
                            if (p2 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olMonday; }
                            if (p3 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olTuesday; }
                            if (p4 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olWednesday; }
                            if (p5 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olThursday; }
                            if (p6 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olFriday; }
                            if (p7 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olSaturday; }
                            break;
                        // Yearly and monthly-by-date use the pattern type alone and take the day
                        // from the start date.
                        case "yearly": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursYearly; break;
                        case "monthlyByDate": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthly; break;
                        case "monthlyByDay":
                            // Monthly by day repeats on the same weekday in the same week of each
                            // month, taken from the start date.
                            recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthNth;
                            //também verificar o dia month nth q eh o olMonthNth e a data com DayOfWeek
                            DayOfWeek dw = dt.DayOfWeek;
                            // The mask holds only the start date's own weekday.
                            switch (dw)
                            {
                                case DayOfWeek.Sunday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday; break;
                                case DayOfWeek.Monday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday; break;
                                case DayOfWeek.Tuesday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olTuesday; break;
                                case DayOfWeek.Wednesday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olWednesday; break;
                                case DayOfWeek.Thursday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olThursday; break;
                                case DayOfWeek.Friday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olFriday; break;
                                case DayOfWeek.Saturday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSaturday; break;
                            }
                            //(nao apagar comentado)olMonthNth ou olWeekNth..acho que olMonthNth de 4 em 4 semanas olWeekNth de 4 em 4 meses
                            double day = System.Math.Ceiling(dt.Day / 7.0);
                            // For example, day 15 gives Ceiling(15/7.0) = Ceiling(2.14) = 3, the
                            // third such weekday, and day 14 gives 2.
                            recPattern.Instance = (int)day; break;
                    }
                    // Column 3 of the recurrence row is the interval; for example, 2 with a weekly
                    // type gives every other week.
                    int recInterval = Convert.ToInt32(dtRecurrent.Rows[0].ItemArray.GetValue(3).ToString());
                    recPattern.Interval = recInterval;
                    //start & end
                    string timeStart = dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                    // Convert.ToDateTime on text such as "9:30:0" gives that time on the current
                    // date; the pattern uses only the time of day. For example, a start at 9:30
                    // with a duration of 90 gives an end of "11:0:0".
                    recPattern.StartTime = Convert.ToDateTime(timeStart);
                    string timeEnd = dt.AddMinutes(duration).Hour + ":" + dt.AddMinutes(duration).Minute + ":" + dt.AddMinutes(duration).Second;
                    recPattern.EndTime = Convert.ToDateTime(timeEnd);
                    //caso seja allday a duraçao é 1440
                    if (time < 0)
                    {
                        // A time below zero marks an all-day entry, for which the pattern gets
                        // 1440 minutes, that is one full day, and the slot is shown as free.
                        recPattern.Duration = 1440;
                        oAppItem.BusyStatus = Outlook.OlBusyStatus.olFree;
                    }
                    // The pattern's start date comes from the date integer alone, with no time
                    // part.
                    DateTime start = u.parseDataSemTime(date);// usado recPatter pq é recorrente data é o mesmo d dados
                    recPattern.PatternStartDate = start;
                    string date2 = dtRecurrent.Rows[0].ItemArray.GetValue(2).ToString();
                    // An empty end date, or "0", leaves the series without an end.
                    if (date2 != "" && date2 != "0")
                    {
                        int d = Convert.ToInt32(date2);
                        DateTime end = u.parseDataSemTime(d);
                        recPattern.PatternEndDate = end;
                    }
                    // Start is set again after the pattern, so the item's first occurrence matches
                    // the server date and time.
                    oAppItem.Start = dt;
                    //verificar se é recorrente caso for recurrent criar excp onde estiver no base de dados, tenho q saber a data
                    //dessa occurencia em particular visto que o recPattern.GetOccurrence da data a partir da hora de inicio.
                    try
                    {
                        // Exceptions need an occurrence to remove, and occurrences exist only once
                        // the series is saved, so the item is saved first.
                        if (dtRecurrentExceptions.Rows.Count > 0)
                        {
                            oAppItem.Save();
                            //erro do outlook que a hora do start tem que ser igual ao sql
                            //exceptions tem hora no outlook
                            for (int j = 0; j < dtRecurrentExceptions.Rows.Count; j++)
                            {
                                // Each exception row gives, in column 0, a date that is combined
                                // with the series' own time to find the single occurrence, which
                                // is then deleted from the series.
                                int edate = Convert.ToInt32(dtRecurrentExceptions.Rows[j].ItemArray.GetValue(0).ToString());
                                DateTime eDate = u.parseData(edate, time);
                                Outlook.AppointmentItem app = recPattern.GetOccurrence(eDate);
                                app.Delete();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure here is only logged, so the item is still saved below, just
                        // without the remaining exceptions.
                        log_debug.WriteLine("criar Exceptions cAIOO: " + exception.Message + "->" + exception.Source.ToString() + "->" + exception.ToString());
                        u.escreve("criar Exceptions cAIOO: " + exception.Message + "->" + exception.Source.ToString());
                    }
                }
                else
                {
                    //caso seja do dia todo tem que ser tudo a zero
                    if (time >= 0)
                    {
                        // A timed single appointment ends duration minutes after its start and
                        // shows as busy.
                        oAppItem.End = oAppItem.Start.AddMinutes(duration);
                        oAppItem.Duration = duration;
                        oAppItem.BusyStatus = Outlook.OlBusyStatus.olBusy;
                    }
                    else
                    {
                         // A time below zero makes the single item an all-day event.
                         oAppItem.AllDayEvent = true;
                    }
                    
                }
                //caso o evento diga duraçao...pode ter duracao 0 quando é allevent
                if (duration > 0)
                { oAppItem.Duration = duration; }
                //organizador..como o outlook cai quando da um spoof entao esta tudo num try catch
                try { if (organizador != ""){
                // The organiser is set by late binding through SetPropertyHelper, and any failure
                // is only logged, so the item is saved either way.
                SetPropertyHelper(oAppItem, "Organizer", organizador); } }
                catch (Exception ex) { log_debug.WriteLine("SetPropertyHelper->" + ex.Message);
                    u.escreve("SetPropertyHelper->"+ex.Message);}
                oAppItem.ResponseRequested = false;
                // Save then Close with olSave writes the item once more and releases any open
                // inspector for it.
                oAppItem.Save();
                oAppItem.Close(Outlook.OlInspectorClose.olSave);
                session.Logoff();
                calendarF = null;
                oFolder = null;
                olApp = null;
                session = null;
                oAppItem = null;
            }
            catch (Exception ex)
            {
                // The log line names the cal_id and the user, so a row that failed to become an
                // item can be traced.
                log_debug.WriteLine("erro creatApp: cal_id=" + cal_id.ToString() + "->" + user + "->"+ ex.Message + "->" + ex.Source.ToString() + "->" + ex.ToString());
                u.escreve("erro creatApp: cal_id=" + cal_id.ToString() + "->" + user + "->" +ex.Message + "->" + ex.Source.ToString() + "->" + ex.ToString());
            }
            log_debug.WriteLine("-------------------fim_createAppointmentsInOutlookObject-------------------");
        }

        /// <summary>
        /// Método que dado o id_Outlook vai buscar a appointment no Outlook correspondente
        /// usa o método GetFirst e GetNext por ser mais eficaz
        /// </summary>
        /// <param name="id_outlook"> id_Outlook que é a EntryID no outlook</param>
        /// <returns>Retorna uma Appointment do Outlook</returns>
        private Outlook.AppointmentItem getAppointmentByIdOutlook(string id_outlook)
        {
            //linha para criar NameSpace com profile
            Outlook.Application olApp = this.applicationObject as Outlook.Application;
            // Searches the default calendar, not an add-in folder, by walking it with GetFirst and
            // GetNext and comparing each EntryID with id_outlook.
            Outlook.NameSpace session = olApp.GetNamespace("MAPI");
            session.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
            Outlook.MAPIFolder oFolder = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            Outlook.Items myItems = oFolder.Items;
            Outlook.AppointmentItem itemAppDS = (Outlook.AppointmentItem)myItems.GetFirst();
            int numOutlookAppointments = myItems.Count;
            for (int i = 0; i < numOutlookAppointments; i++)
            {
                // Stops at the first item whose EntryID matches.
                if (itemAppDS.EntryID.ToString() == id_outlook) { break; }
                itemAppDS = (Outlook.AppointmentItem)myItems.GetNext();
            }
            session.Logoff();
            olApp = null;
            session = null;
            myItems = null;
            oFolder = null;
            return itemAppDS;
        }

        /// <summary>
        /// Método que é feita a busca differente pelo ID do calendario, foi feito para diminuir o tempo.
        /// </summary>
        /// <param name="cal_id">id do calendario</param>
        /// <returns>Retorna a AppoitmentItem que tem o id pedido</returns>
        private Outlook.AppointmentItem getAppointmentByCalid(int cal_id)
        {
            // Finds the item by calid in the current assistant's folder, so the assistant and
            // permi must already match the folder wanted.
            string assistente = u.getAssistenteHKCU();
            //linha para otter folder
            Outlook.Items myItems = this.MAPIRoot.Folders["Calendar_iPC " + assistente + " " + permi].Items;
            // Starts as null, so a lookup that fails leaves null to return.
            Outlook.AppointmentItem item = null;
            Outlook.Items found;
            try
            {
                // Restrict filters the folder on the user property calid, so no loop over the
                // items is needed.
                found = myItems.Restrict("[calid] = " + cal_id);
                //utilgicamente só ira aparecer um
                if (found.Count == 1)
                {
                    // Only an exact single match is returned; zero or several matches give null,
                    // and sincroGestorParaOutlook then creates a new item.
                    item = (Outlook.AppointmentItem)found[1];
                } else{ item = null; }
                found = null;
            }
            catch (Exception) { found = null; item = null; }
            myItems = null;
            return item;
        }

        /// <summary>
        /// Metodo que atualiza a appointment do Outlook com os dados da base de dados.
        /// </summary>
        /// <param name="oAppt">appointment do Outlook</param>
        /// <param name="user">login do utilizador</param>
        /// <param name="access">acesso ao appointment, R,P</param>
        /// <param name="date">data</param>
        /// <param name="time">hora</param>
        /// <param name="duration">duraçao,limite 24h</param>
        /// <param name="priority">prioridade</param>
        /// <param name="name">nome/sumario</param>
        /// <param name="description">descrição</param>
        /// <param name="location">localizaçao/ adicionado a mais</param>
        private void updateAppointmentsInOutlookObject(Outlook.AppointmentItem oAppt, string user, string cal_create_by, string cal_status, int date, int time, int mod_date, int mod_time, int duration, int priority, string type, string access, string name, string description, string location, DataTable dtRecurrent, DataTable dtRecurrentExceptions, DataTable dtReminder, DataTable dtCategory, DataTable dtParticipantes)
        {
            // Writes the server values into an item that already exists, following the same field,
            // reminder, priority, attendee and recurrence mapping as
            // createAppointmentsInOutlookObject, but keeps the item and its calid; any failure is
            // logged and the item is left as far as it got.
            log_debug.WriteLine("-------------------updateAppointmentsInOutlookObject-------------------");
            try
            {
                oAppt.Subject = name;
                oAppt.Body = description;
                oAppt.Location = location;
                DateTime dt = u.parseData(date, time);
                oAppt.Start = dt;
                // The calid is read from the item itself, and is used below to look up each
                // participant's status.
                int cal_id = Convert.ToInt32(oAppt.UserProperties["calid"].Value);
                // The three properties are added and then filled, so the item carries the server's
                // latest modification time, creator and status.
                oAppt.UserProperties.Add("LastModification", Outlook.OlUserPropertyType.olDateTime, Type.Missing, Type.Missing);
                oAppt.UserProperties.Add("calcreateby", Outlook.OlUserPropertyType.olText, Type.Missing, Type.Missing);
                oAppt.UserProperties.Add("CalStatus", Outlook.OlUserPropertyType.olText, Type.Missing, Type.Missing);
                oAppt.UserProperties["LastModification"].Value = u.parseData(mod_date, mod_time);
                oAppt.UserProperties["calcreateby"].Value = cal_create_by;
                oAppt.UserProperties["CalStatus"].Value = cal_status;
                oAppt.ResponseRequested = false;
                if (access.Equals("R"))
                { oAppt.Sensitivity = Outlook.OlSensitivity.olPrivate; }
                // The reminder is switched on only when there is exactly one reminder row.
                if (dtReminder.Rows.Count == 1)
                {
                    oAppt.ReminderSet = true;
                    int reminder = Convert.ToInt32(dtReminder.Rows[0].ItemArray.GetValue(5).ToString());
                    oAppt.ReminderMinutesBeforeStart = reminder;
                }
                else
                { oAppt.ReminderSet = false; }
                if (dtCategory.Rows.Count > 0)
                {
                    oAppt.Categories = dtCategory.Rows[0].ItemArray.GetValue(2).ToString();
                }
                oAppt.IsOnlineMeeting = false;
                //prioridade outlook tem apenas 3 valores que sao low, normal e high e sistema apenas 1...3
                switch (priority)
                {
                    case 1: oAppt.Importance = Outlook.OlImportance.olImportanceLow; break;
                    case 2: oAppt.Importance = Outlook.OlImportance.olImportanceNormal; break;
                    case 3: oAppt.Importance = Outlook.OlImportance.olImportanceHigh; break;
                }
                // The attendee list is built again from scratch, in the same ";"-separated form as
                // when the item is created.
                string participantes = "";
                string nparticip = "";
                //marcar como invite
                if (dtParticipantes.Rows.Count > 1)
                {
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                }
                for (int s = 0; s < dtParticipantes.Rows.Count; s++)
                {
                    nparticip = dtParticipantes.Rows[s].ItemArray.GetValue(0).ToString();
                    DataTable dsStatus;
                    // Statuses are read for each participant, but no branch of the switch below
                    // changes the item.
                    dsStatus = bd.getCalSatusByCal_idAndUser(cal_id, nparticip);
                    participantes = participantes + bd.getNameByUserInIPBox(nparticip).ToString() + ";";
                    switch (dsStatus.Rows[0].ItemArray.GetValue(0).ToString())
                    {
                        case "A": break;
                        case "W": break;
                        case "O": break;
                        case "R": break;
                    }
                }
                //ao atualizar os participantes perde o organizador
                oAppt.RequiredAttendees = participantes;
                oAppt.Recipients.ResolveAll();
                // From here to the final save, the recurrence handling is the same as in
                // createAppointmentsInOutlookObject.
                if (dtRecurrent.Rows.Count > 0)
                {
                    Outlook.RecurrencePattern recPattern = oAppt.GetRecurrencePattern();
                    switch (dtRecurrent.Rows[0].ItemArray.GetValue(1).ToString())
                    {
                        case "daily": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursDaily; break;
                        case "weekly":
                            recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
                            string strRecweek = dtRecurrent.Rows[0].ItemArray.GetValue(4).ToString();
                            int p1 = strRecweek.ToCharArray()[0].CompareTo('y');
                            int p2 = strRecweek.ToCharArray()[1].CompareTo('y');
                            int p3 = strRecweek.ToCharArray()[2].CompareTo('y');
                            int p4 = strRecweek.ToCharArray()[3].CompareTo('y');
                            int p5 = strRecweek.ToCharArray()[4].CompareTo('y');
                            int p6 = strRecweek.ToCharArray()[5].CompareTo('y');
                            int p7 = strRecweek.ToCharArray()[6].CompareTo('y');
                            // The weekly flag string, Sunday first, is read as in
                            // createAppointmentsInOutlookObject.
                            recPattern.DayOfWeekMask = (p1 == 0) ? Outlook.OlDaysOfWeek.olSunday : 0;
                            if (p2 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olMonday; }
                            if (p3 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olTuesday; }
                            if (p4 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olWednesday; }
                            if (p5 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olThursday; }
                            if (p6 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olFriday; }
                            if (p7 == 0) { recPattern.DayOfWeekMask = recPattern.DayOfWeekMask | Outlook.OlDaysOfWeek.olSaturday; }
                            break;
                        case "yearly": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursYearly; break;
                        case "monthlyByDate": recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthly; break;
                        case "monthlyByDay":
                            recPattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursMonthNth;
                            //também verificar o dia month nth q eh o olMonthNth e a data com DayOfWeek
                            DayOfWeek dw = dt.DayOfWeek;
                            switch (dw)
                            {
                                case DayOfWeek.Sunday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSunday; break;
                                case DayOfWeek.Monday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olMonday; break;
                                case DayOfWeek.Tuesday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olTuesday; break;
                                case DayOfWeek.Wednesday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olWednesday; break;
                                case DayOfWeek.Thursday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olThursday; break;
                                case DayOfWeek.Friday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olFriday; break;
                                case DayOfWeek.Saturday: recPattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olSaturday; break;
                            }
                            //(nao apagar comentado)olMonthNth ou olWeekNth..acho que olMonthNth de 4 em 4 semanas olWeekNth de 4 em 4 meses
                            double day = System.Math.Ceiling(dt.Day / 7.0);
                            // For example, day 22 gives Ceiling(3.14) = 4, the fourth such weekday
                            // of the month.
                            recPattern.Instance = (int)day;
                            break;
                    }
                    // Column 3 of the recurrence row is the interval, as when the item is created.
                    int recInterval = Convert.ToInt32(dtRecurrent.Rows[0].ItemArray.GetValue(3).ToString());
                    recPattern.Interval = recInterval;
                    //start & end
                    string timeStart = dt.Hour + ":" + dt.Minute + ":" + dt.Second;
                    // Only the time of day from these values is used by the pattern.
                    recPattern.StartTime = Convert.ToDateTime(timeStart);
                    string timeEnd = dt.AddMinutes(duration).Hour + ":" + dt.AddMinutes(duration).Minute + ":" + dt.AddMinutes(duration).Second;
                    recPattern.EndTime = Convert.ToDateTime(timeEnd);
                    //caso seja allday a duraçao é 1440
                    if (time < 0)
                    {
                        // A time below zero marks an all-day series: the pattern gets 1440 minutes
                        // and the slot is shown as free.
                        recPattern.Duration = 1440;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olFree;
                    }
                    // The pattern's start date comes from the date integer alone.
                    DateTime start = u.parseDataSemTime(date);// usado recPatter pq é recorrente data é o mesmo d dados
                    recPattern.PatternStartDate = start;
                    string date2 = dtRecurrent.Rows[0].ItemArray.GetValue(2).ToString();
                    // An empty end date, or "0", leaves the series without an end.
                    if (date2 != "" && date2 != "0")
                    {
                        int d = Convert.ToInt32(date2);
                        DateTime end = u.parseDataSemTime(d);
                        recPattern.PatternEndDate = end;
                    }
                    // Start is set again after the pattern so the first occurrence matches the
                    // server.
                    oAppt.Start = dt;
                    //verificar se é recorrente caso for recurrent criar excp onde estiver no base de dados, tenho q saber a data
                    //dessa occurencia em particular visto que o recPattern.GetOccurrence da data a partir da hora de inicio.
                    try
                    {
                        // Exceptions are applied only after a save, for the same reason as in
                        // createAppointmentsInOutlookObject.
                        if (dtRecurrentExceptions.Rows.Count > 0)
                        {
                            //eh preciso fazer o save
                            oAppt.Save();
                            //erro do outlook que a hora do start tem que ser igual ao sql
                            //exceptions tem hora no outlook
                            for (int j = 0; j < dtRecurrentExceptions.Rows.Count; j++)
                            {
                                int edate = Convert.ToInt32(dtRecurrentExceptions.Rows[j].ItemArray.GetValue(0).ToString());
                                // Each exception date is combined with the series' time, so
                                // GetOccurrence finds the occurrence that starts at that time.
                                DateTime eDate = u.parseData(edate, time);
                                Outlook.AppointmentItem app = recPattern.GetOccurrence(eDate);
                                app.Delete();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        log_debug.WriteLine("criar Exceptions update: " + exception.Message + "->" + exception.Source.ToString() + " e.InnerException=" + exception.InnerException);
                        u.escreve("criar Exceptions update: " + exception.Message + "->" + exception.Source.ToString() + " e.InnerException=" + exception.InnerException);
                    }
                }
                else
                {
                    //caso seja do dia todo tem que ser tudo a zero
                    if (time >= 0)
                    {
                        // A timed single appointment is given its end and duration from the server
                        // and shown as busy.
                        oAppt.End = oAppt.Start.AddMinutes(duration);
                        oAppt.Duration = duration;
                        oAppt.BusyStatus = Outlook.OlBusyStatus.olBusy;
                    }
                    else
                    {
                        // A time below zero turns the item into an all-day event.
                        oAppt.AllDayEvent = true;}
                }
                //caso o evento diga duraçao...pode ter duracao 0 quando é allevent
                if (duration > 0)
                { oAppt.Duration = duration; }
                oAppt.ResponseRequested = false;
                // Saving raises the folder's ItemChange, which does nothing here while del is
                // raised.
                oAppt.Save();
                oAppt.Close(Outlook.OlInspectorClose.olSave);
                oAppt = null;
            }
            catch (Exception ex)
            { log_debug.WriteLine("error updateAppointmentsInOutlookObject ex.Message: "+ex.Message+ " ex.Source: "+ex.Source.ToString()+" ex.InnerException=" + ex.InnerException); 
                u.escreve("error updateAppointmentsInOutlookObject ex.Message: " + ex.Message + " ex.Source: " + ex.Source.ToString() + " ex.InnerException=" + ex.InnerException); }
        }

        //métodos de operações auxiliares

        /// <summary>
        /// Método que retorna o número de itens dentro de uma pasta
        /// </summary>
        public void getFolderItems()
        {
            // myMAPIFolders and itensCount must have the same length, as gerarCalendarios makes
            // them; before the first build both are null and this throws.
            for (int i = 0; i < myMAPIFolders.Length; i++)
            {
                // Each Items.Count is read live from Outlook, so the stored counts match the
                // folders at the time of the call.
                itensCount[i] = myMAPIFolders[i].Items.Count;
            }
        }

        /// <summary>
        /// Método que retorna o numero de itens da pasta ativa
        /// </summary>
        /// <returns>Retorna o numero de itens da pasta ativa</returns>
        public int numFolderItems()
        {
            // Counts the folder now shown in the explorer, which may be any folder and not only
            // one of the add-in's.
            return explorer.CurrentFolder.Items.Count;
        }

        /// <summary>
        /// Evento de apagar uma appoitment no Outlook que é disparado antes do evento de remove, cancela o evneto
        /// de remove na base de dados
        /// </summary>
        /// <param name="item">objeto que é apagado</param>
        /// <param name="cancel">falso</param>
        public void AppointmentItem_BeforeDelete(object item, ref bool cancel)
        {
            // BeforeDelete handler: a delete the login is allowed to make is applied on the server
            // and allowed to go ahead, and any other delete is cancelled; while del is raised,
            // cancel is left as passed in.
            u.escreve("Item_BeforeDelete");
            // Without a connection, the delete is neither checked nor cancelled.
            if (logonOk)
            {
                u.escreve("estou no AppointmentItem_BeforeDelete");
                // The add-in's own deletes, made while del is raised, are let through without any
                // lookup.
                if (del == 0)
                {
                    // The assistant comes from the folder shown in the explorer; a name without
                    // two spaces leaves the stored assistant as it was.
                    string strF = explorer.CurrentFolder.Name;
                    int I_indexspace1 = strF.IndexOf(" ", 0);
                    int I_indexspace2 = strF.IndexOf(" ", I_indexspace1 + 1);
                    if (I_indexspace1 != -1 && I_indexspace2 != -1)
                    {
                        string strAssistant = strF.Substring(I_indexspace1 + 1, I_indexspace2 - I_indexspace1 - 1);
                        u.setAssistenteHKCU(strAssistant);
                    }
                    string login = u.getLoginHKCU();
                    string assistente = u.getAssistenteHKCU();
                    setpermi();
                    // An item without calid throws at the calid read below, leaving cancel as it
                    // was.
                    Outlook.AppointmentItem AppDelete = (Outlook.AppointmentItem)item;
                    //ir buscar o id no assistente.
                    int cal_id = Convert.ToInt32(AppDelete.UserProperties["calid"].Value);
                    //ir ver qual o cal_status porque pode-se apagar só o organizador
                    DataTable dtcalstat;
                    string calstatus, sqlst;
                    //verificar cal_status na webcal_entry_user
                    sqlst = "select cal_status from webcal_entry_user where cal_login= '" + assistente.Replace("'", "''") + "' and cal_id = " + cal_id + ";";
                    // The status read here is the assistant's status on the entry; "O" is the
                    // value the rule below accepts together with "WALL".
                    dtcalstat = bd.askDataSet(sqlst);
                    calstatus = dtcalstat.Rows[0].ItemArray.GetValue(0).ToString();
                    //ir ver o cal_create_by na webcal_entry para ver quem é que criou o event
                    DataTable dtcalby;
                    string calby, sqlby;
                    // The creator of the entry decides the "WOWN" case, which allows the delete
                    // only when the creator is the login.
                    sqlby = "select cal_create_by from webcal_entry where cal_id= " + cal_id + ";";
                    dtcalby = bd.askDataSet(sqlby);
                    calby = dtcalby.Rows[0].ItemArray.GetValue(0).ToString();
                    //ver fixe porque o del era para ser feito só quando tivesse sido apagado
                    if (permi.Equals("WALL") && calstatus.Equals("O") || permi.Equals("WOWN") && calby.Equals(login))
                    {
                        //fazer o apagar qd a appointment é apagada na base de dados nao cria ciclos ( se der temos que passar para o beforedelete)
                        bd.deleteAppointmentByUser(assistente, AppDelete);//da erro em recorrencias
                        u.escreve("ja apagou");
                        // The server row is already gone by this point, so letting the delete go
                        // on keeps both sides matching.
                        cancel = false;
                    }
                    else
                    {
                        u.escreve("Does not have permissions to erase!!!");
                        // Cancelling keeps the item in Outlook, so nothing needs to be rebuilt.
                        cancel = true;
                    }
                    AppDelete = null;

                }
            }
            else
            {
                u.escreve("Configure TalbeNex Settings");
            }
            item = null;
            u.escreve("fim Item_BeforeDelete");
        }
        private void Folders_FolderAdd(Outlook.MAPIFolder folder)
        {
            folder = null;
        }

        private void Folders_FolderChange(Outlook.MAPIFolder folder)
        {
            folder = null;
        }

        private void Folders_FolderRemove()
        {
        }        

        //funções uteis
        #region funções
        private object GetStoreIDFromOutlookItem(object OutlookItem)
        {
            // Every property is read by late binding, so any item type that has Parent and EntryID
            // works; the StoreID comes from the item's parent folder.
            object EntryID = GetPropertyHelper(OutlookItem, "EntryID");
            object parent = GetPropertyHelper(OutlookItem, "Parent");//pasta
            object StoreID = GetPropertyHelper(parent, "StoreID");
            parent = null;
            OutlookItem = null;
            return StoreID;
        }

        /// <summary>
        /// Returns the Name of the item's parent folder, read by late binding; the item handlers
        /// take the assistant from this name.
        /// </summary>
        private object GetFolderNameFromOutlookItem(object OutlookItem)
        {
            object parent = GetPropertyHelper(OutlookItem, "Parent");//pasta
            object folderName = GetPropertyHelper(parent, "Name");
            parent = null;
            OutlookItem = null;
            return folderName;
        }

        /// <summary>
        /// ir buscar a message da Appointment
        /// </summary>
        /// <param name="OutlookItem"></param>
        /// <returns></returns>
        private MAPI.Message GetMessageFromOutlookItem(object OutlookItem)
        {
            // EntryID from the item and StoreID from its parent folder are the two keys GetMessage
            // needs to find the same message in MAPISession.
            object EntryID = GetPropertyHelper(OutlookItem, "EntryID");
            object parent = GetPropertyHelper(OutlookItem, "Parent");//pasta
            object StoreID = GetPropertyHelper(parent, "StoreID");
            // MAPISession must be logged on already, which delAppt does just before calling this.
            MAPI.Message appointment = (MAPI.Message)MAPISession.GetMessage(EntryID, StoreID);
            EntryID = null;
            parent = null;
            OutlookItem = null;
            StoreID = null;
            return appointment;
        }

        /// <summary>
        /// ir buscar o get a diferentes propriedades
        /// </summary>
        /// <param name="targetObject"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private object GetPropertyHelper(object targetObject, string propertyName)
        {
            // A GetProperty call by name; on a COM object, InvokeMember goes through late binding,
            // so the property name is resolved only at run time.
            return targetObject.GetType().InvokeMember(
                            propertyName,
                            System.Reflection.BindingFlags.GetProperty |
                                System.Reflection.BindingFlags.Instance |
                                System.Reflection.BindingFlags.Public,
                            null,
                            targetObject,
                            null,
                            System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Sets the named property to valor, then reads it back and returns what the object holds
        /// after the set, which may not be the text passed in.
        /// </summary>
        private object SetPropertyHelper(object targetObject, string propertyName, string valor)
        {
            object[] parameters = new object[1];
            parameters[0] = valor;
            targetObject.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
            null, targetObject, parameters);
            parameters = null;
            return targetObject.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.GetProperty |
                                System.Reflection.BindingFlags.Instance |
                                System.Reflection.BindingFlags.Public,
                            null,
                            targetObject,
                            null,
                            System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Opens its own MAPI session for each call, looks up the item's message by EntryID and
        /// StoreID, deletes it, and logs off; any failure is logged and the item is left as it was.
        /// </summary>
        public void delAppt(object item)
        {
            try
            {
                MAPISession = new MAPI.Session();
                // The Logon arguments pass no profile name and false for the flags, so the session
                // that is already running is the one used.
                MAPISession.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, false, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                MAPI.Message MAPIitem = GetMessageFromOutlookItem(item);
                MAPIitem.Delete(false);
                MAPISession.Logoff();
                MAPISession = null;
                MAPIitem = null;
                item = null;
            }
            catch (Exception exso) { log_debug.WriteLine("erro delappt: " + exso.Message + "->" + exso.Source.ToString()); u.escreve("erro delappt: " + exso.Message + "->" + exso.Source.ToString()); }
        }

        /// <summary>
        /// Método para restaurar appointment de acordo com a permissão e o intervalo escolhido.
        /// </summary>
        private void Restaurar()
        {
            // Rebuilds the current assistant's folder from the server over the full
            // 30*espacotempo-day window, then saves the server's current time as the login's sync
            // point; each step reports its own failure and the next step still runs.
            try
            {
                // Without a connection, nothing is deleted, and only the settings message is
                // shown.
                if (logonOk)
                {
                // The window starts 30*espacotempo days before the server's clock, the same window
                // the Restore button uses.
                DateTime dt = bd.datetimePostgreSQL();
                TimeSpan tsgd = new TimeSpan(30 * espacotempo, 0, 0, 0, 0);
                DateTime dtgestao = dt.Subtract(tsgd); //mudar qd quiser
                string assistente = u.getAssistenteHKCU();
                string login = u.getLoginHKCU();
                // permi must match the assistant before deleteAllAppointmentsInOutlook and
                // sincroGestorParaOutlook look up the folder by name.
                setpermi();
                // Same order as in the Restore button: delete locally, reset the Outlook ids held
                // on the server, then recreate from the server rows.
                try { deleteAllAppointmentsInOutlook(); }
                catch (Exception exn) { u.escreve("erro restaurar delall: " + exn.Message); }
                try { bd.resetAllIdOutlookByUser(assistente); }
                catch (Exception expt) { u.escreve(expt.Message); }
                try { sincroGestorParaOutlook(dtgestao); }
                catch (Exception exGO) { u.escreve("erro resturar sincGO: " + exGO.Message); }
                for (int i = 1; i < 20; i++)
                {
                }
                // Saving the sync time marks the restore as a completed sync for the login.
                try { bd.setNowDataSincroByUser(login); }
                catch (Exception exnow) { u.escreve(exnow.Message); }

                }
                else
                {
                    u.escreve("Configure TalbeNex Settings");
                }
            }
            catch (Exception ex)
            {u.escreve("erro Restaurar(): " + ex.Message);}
        }

        /// <summary>
        /// Método que define a permissão sobre o calendario do assistente: WALL[total] READ[leitura] WOWN[participação].
        /// </summary>
        public void setpermi()
        {
            // Reads the assistant and login back through u, so the result follows whatever
            // assistant was stored last.
            string assistente = u.getAssistenteHKCU();
            string login = u.getLoginHKCU();
            //se for o proprio calendario tem WALL, caso contrario vai á base de dados
            if (assistente == login)
            { permi = "WALL"; }
            else
            {
                DataTable dtpermi;
                // With no row for the assistant and login, Rows[0] throws and permi keeps its
                // earlier value.
                dtpermi = bd.getPermissoes(assistente, login);
                // Trim removes padding on both sides, so the stored value compares equal to
                // "WALL", "WOWN" or "READ".
                permi = dtpermi.Rows[0].ItemArray.GetValue(0).ToString().Trim();
                dtpermi = null;
            }
        }

        /// <summary>
        /// Método para ir buscar a permissão em relação a pastas
        /// </summary>
        /// <returns>Retorna a permissão</returns>
        public string getpermi()
        {
            // Same rule as setpermi, but it returns the value and leaves permi untouched, so
            // gerarCalendarios can name folders without changing the permission in force.
            string assistente = u.getAssistenteHKCU();
            string login = u.getLoginHKCU();
            //se for o proprio calendario tem WALL, caso contrario vai á base de dados
            string retorno;
            // A login working on its own calendar always gets "WALL", with no server query.
            if (assistente == login)
            { 
                retorno = "WALL";}
            else
            {
                DataTable dtpermi;
                dtpermi = bd.getPermissoes(assistente, login);
                // The first column of the first row, trimmed, as in setpermi; with no row, Rows[0]
                // throws.
                retorno = dtpermi.Rows[0].ItemArray.GetValue(0).ToString().Trim();
                dtpermi = null;                
            }
            return retorno;
        }
        #endregion
        /// <summary>
        /// Método de restaurar recomendado para todos os assistentes
        /// </summary>
        public void Restaurar_Total()
        {
            // Restores every folder in turn: it builds the folders when the login changed, then
            // shows each folder and runs Restaurar for its assistant; a failure in one folder is
            // logged and the next one still runs.
            log_debug.WriteLine("-------------------Restaurar_Total-------------------");
            // Like the Restore button, the restore's own deletes and creates must not reach the
            // item handlers as user edits.
            System.Threading.Interlocked.Increment(ref del);
            try
            {
                // The login is read once for the whole restore.
                string login = u.getLoginHKCU();
                #region gerarcalendarios
                try
                {
                    if (login != loginC)
                    {
                        // loginC is set before gerarCalendarios, so a build that fails is not
                        // tried again on the next call.
                        loginC = login;
                        // After building, the explorer is switched to the login's own calendar at
                        // index 0.
                        gerarCalendarios();
                        //tirar para eventos
                        //carregar a pasta principal
                        explorer.CurrentFolder = myMAPIFolders[0];
                    }
                }
                catch (Exception exg)
                {
                    log_debug.WriteLine("erro ger: " + exg.Message);
                    u.escreve("erro ger: " + exg.Message);
                }
                #endregion
                #region restaurar
                // Each folder is shown in the explorer before it is restored, so any code that
                // reads the explorer's folder sees the one being rebuilt.
                for (int i = 0; i < myMAPIFolders.Length; i++)
                {
                    // A failure in this line is not caught by the inner try, so it ends the whole
                    // restore in the outer catch.
                    explorer.CurrentFolder = myMAPIFolders[i];
                    try
                    {
                        u.setAssistenteHKCU(assistentes[i]);
                        setpermi();
                        // Restaurar reads the assistant and permi just stored, so the two lines
                        // before it must run first.
                        Restaurar();
                        getFolderItems();
                    }
                    catch (Exception exRestauratotal)
                    {
                        log_debug.WriteLine("restaurar total in restaurar total: " + exRestauratotal.Message);
                        u.escreve("restaurar total in restaurar total: " + exRestauratotal.Message);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                log_debug.WriteLine("erro Restaurar_Total() " + ex.Message);
                u.escreve("erro Restaurar_Total() " + ex.Message);
            }
            System.Threading.Interlocked.Decrement(ref del);
            log_debug.WriteLine("Fim Restaurar_Total");
        }
        
        /// <summary>
        /// Método dispara quando se faz operações dentro do explorer
        /// </summary>
        /// <param name="ClipboardContent"></param>
        /// <param name="Target"></param>
        /// <param name="Cancel"></param>
        private void Explorer_BeforeItemPaste(ref object ClipboardContent, Outlook.MAPIFolder Target, ref bool Cancel)
        {
            // On a paste that follows a copy, sets calid to -1 on each appointment in the
            // clipboard selection, so the pasted copies reach ItemAdd as new items rather than as
            // copies of a server entry.
            log_debug.WriteLine("-------------------Explorer_BeforeItemPaste-------------------");
            // Only a clipboard that holds an Outlook selection, following a copy in this explorer,
            // is changed.
            if (ClipboardContent is Outlook.Selection && ev_copy)
            {
                Outlook.Selection sel = ClipboardContent as Outlook.Selection;

                foreach (object o in sel)
                {
                    Outlook.AppointmentItem ai = o as Outlook.AppointmentItem;

                    if (ai != null)
                    {
                        // -1 is the value myOlItems_ItemAdd treats as having no server entry.
                        ai.UserProperties["calid"].Value = -1;
                        // For a target folder whose name ends in "READ", the loop stops after the
                        // first appointment.
                        if (Target.Name.EndsWith("READ"))
                        {
                            break;
                        }
                    }
                    
                }
                sel = null;
            }
            // The flag is lowered after every paste, so a later paste with no copy before it
            // changes nothing.
            ev_copy = false;
        }

        /// <summary>
        /// Método que dispara quando se faz <Copy> no explore
        /// </summary>
        /// <param name="Cancel">falso</param>
        private void Explorer_BeforeItemCopy(ref bool Cancel)
        {
            // Raises ev_copy, so the next paste knows its items came from a copy made in this
            // explorer.
            log_debug.WriteLine("-------------------Explorer_BeforeItemCopy-------------------");
            ev_copy = true;
            try
            {
                // Reads the explorer's current selection; any failure is shown through u and the
                // copy still goes ahead.
                Outlook.Selection sel = this.explorer.Selection;

                foreach (object o in sel)
                {
                    Outlook.AppointmentItem ai = o as Outlook.AppointmentItem;

                    if (ai != null)
                    {
                        if (this.explorer.CurrentFolder.Name.EndsWith("WALL") || this.explorer.CurrentFolder.Name.EndsWith("WOWN"))
                        {
                        }
                        
                    }
                }
                sel = null;
            }
            catch (Exception ex)
            { u.escreve("erro Explorer_BeforeItemCopy" + ex.Message); }
        }

        private void myOlAPP_Startup()
        {
        }

        /// <summary>
        /// Método que dispara quando se apaga a session
        /// </summary>
        private void myOlApp_Quit()
        {
            // Runs when Outlook quits. It stops the timer through Close and Dispose and drops the
            // Outlook references, then forces two collection passes as OnDisconnection does.
            addInInstance = null;
            applicationObject = null;
            assistentes = null;
            // Close and Dispose on the timer end any pending run before the references it uses are
            // cleared.
            Clock.Close();
            Clock.Dispose();
            explorer = null;
            explorers = null;
            f = null;
            filePath = null;
            filePathA = null;
            filePathL = null;
            folders = null;
            itensCount = null;
            loginC = null;
            MAPIRoot = null;
            MAPISession = null;
            MyButtonRestaurar = null;
            MyButtonSettings = null;
            myMAPIFolders = null;
            myOlItems = null;
            pBarForm = null;
            permi = null;
            myOlApp = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Método que testa a ligação ao servidor
        /// </summary>
        public void testar_login()
        {
            
                // Reconnects with the saved settings and records the outcome in logonOk; it only
                // connects and runs no sync.
                if (u.getLoginHKCU() != "error" && u.getAssistenteHKCU() != "error" && u.getServerHKCU() != "error")
                {
                    try
                    {
                        // The old connection is closed first, and a failure to close is shown but
                        // does not stop the connect attempt.
                        try { bd.disconect(); } catch (Exception exooo) { u.escreve(exooo.Message); }
                        try
                        {
                            // A connect failure leaves logonOk false, so the handlers and sync
                            // methods show the settings message instead of working.
                            bd.connect();
                            logonOk = true;
                        }
                        catch (Exception exo)
                        {
                            u.escreve("Restaura bdconnect: " + exo.Message);
                            logonOk = false;
                        }
                    }
                    catch
                    {
                        u.escreve("Did not connect to the server, verifies if TalbeNex settings are correct!3");
                        logonOk = false;
                    }
                }
                else { logonOk = false; }
            
        }

        private void nao_faz_nada(object Item)
        { }

        private void nao_faz_nada2()
        { }

        /// <summary>
        /// Método para resetar os eventos do outlook e nao apagar o addIn
        /// </summary>
        public void reset_events()
        {
            try
            {
                for (int i = 0; i < myMAPIFolders.Length; i++)
                {
                    myMAPIFolders[i].Items.ItemAdd += null;
                    myMAPIFolders[i].Items.ItemChange += null;
                    myMAPIFolders[i].Items.ItemRemove += null;
                }
            }
            catch (Exception ex)
            { log_debug.WriteLine("erro reset_events->" + ex.Message + "->" + ex.Source); }
        }

        /// <summary>
        /// Método que faz dispose quando fecha a janela do explorador
        /// </summary>
        private void explorers_close()
        {
            // Clears the explorer references only once no explorer is left open.
            if (myOlApp.Explorers.Count == 0)
            {
                explorer = null;
                explorers = null;
            }
        }

        /// <summary>
        /// Runs when the watched explorer closes. Once the last explorer goes, it releases the
        /// timer, the event holders and the Outlook references, and forces collection.
        /// </summary>
        private void Explorer_Close()
        {
            // Lowering the count also stops the timer cycle, because Clock_Elapsed neither works
            // nor arms the next run while the count is zero.
            ExplorerCount--;
            // Either test is enough: the host's own count of one or fewer, or the add-in's count
            // reaching zero.
            if (myOlApp.Explorers.Count <= 1 || ExplorerCount == 0)
            {
                explorer = null;
                explorers = null;
                // Clearing eventSinks drops the references that kept the handled objects, and so
                // their handlers, alive.
                eventSinks.Clear();
                eventSinks = null;
                addInInstance = null;
                applicationObject = null;
                assistentes = null;
                Clock.Close();
                Clock.Dispose();
                explorer = null;
                explorers = null;
                f = null;
                filePath = null;
                filePathA = null;
                filePathL = null;
                folders = null;
                itensCount = null;
                loginC = null;
                MAPIRoot = null;
                MAPISession = null;
                MyButtonRestaurar = null;
                MyButtonSettings = null;
                myMAPIFolders = null;
                myOlItems = null;
                pBarForm = null;
                permi = null;
                myOlApp = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// Método para criar um appointment para os eventos validos e relativamente velozes
        /// </summary>
        /// <returns>Retorna a AppointmentItem</returns>
        public Outlook.AppointmentItem createAppointForEvents()
        {
            // Creates one placeholder appointment in the default calendar and returns it after
            // saving, or returns null when any step fails.
            try
            {
                // Works on the default calendar, not on any add-in folder, so the item raises none
                // of the watched folders' events.
                Outlook.Application olApp = this.applicationObject as Outlook.Application;
                Outlook.NameSpace session = olApp.GetNamespace("MAPI");
                session.Logon("YourValidProfile", System.Reflection.Missing.Value, 0, 1);
                Outlook.MAPIFolder calendarF = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                Outlook.AppointmentItem oAppItem = (Outlook.AppointmentItem)calendarF.Items.Add(Outlook.OlItemType.olAppointmentItem);
                oAppItem.Subject = "for events";
                oAppItem.Body = "for events";
                oAppItem.Location = "for events";
                // The start comes from u.parseData with these fixed values, so every call produces
                // an item at the same moment.
                DateTime dt = u.parseData(20000101, 101010);
                oAppItem.Start = dt;
                oAppItem.ReminderSet = false;
                oAppItem.BusyStatus = Outlook.OlBusyStatus.olBusy;
                oAppItem.IsOnlineMeeting = false;
                oAppItem.ResponseRequested = false;
                // Saved and closed before the return, so the caller gets an item that already
                // exists in the store.
                oAppItem.Save();
                oAppItem.Close(Outlook.OlInspectorClose.olSave);
                session.Logoff();
                calendarF = null;
                olApp = null;
                session = null;
                // The namespace is logged off before the return, but the item reference stays
                // valid for the caller.
                return oAppItem;
            }
            catch (Exception ex)
            { u.escreve("erro createAppointForEvents: " + ex.Message + "->" + ex.Source.ToString());
            // Any failure is shown through u, and the caller receives null.
            return null;
            }
        }
        private void inspectors_NewInspector(Outlook.Inspector Inspector)
        {

        }        
    }
}
