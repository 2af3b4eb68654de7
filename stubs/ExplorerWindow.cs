// Stand-in for the host (a plain window showing an Outlook explorer: command bar buttons, folders, items), used to run the add-in without Outlook.
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Outlook
{
    public class ExplorerWindow : Form
    {
        readonly Explorer explorer;
        readonly ListBox folderList = new ListBox { Dock = DockStyle.Left, Width = 200, DisplayMember = "Name" };
        readonly ListView itemList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        bool updating;
        int refreshPending;

        public ExplorerWindow(Explorer explorer)
        {
            this.explorer = explorer;
            Width = 800;
            Height = 500;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Buttons are read from the bars only once, when the window is built, so bars or
            // buttons added later, and later changes to Caption or Visible, never show here, while
            // Office updates a bar as its controls change.
            foreach (CommandBar cb in explorer.CommandBars)
                foreach (CommandBarControl c in cb.Controls)
                    if (cb.Visible && c.Visible && c is CommandBarButton b)
                    {
                        var button = new Button { Text = b.Caption, AutoSize = true };
                        button.Click += (s, e) => b.Execute();
                        bar.Controls.Add(button);
                    }
            itemList.Columns.Add("Start", 150);
            itemList.Columns.Add("Subject", 400);
            Controls.Add(itemList);   // added first so it fills what the folder list and the bar leave
            Controls.Add(folderList);
            Controls.Add(bar);
            folderList.SelectedIndexChanged += (s, e) =>
            {
                if (!updating && folderList.SelectedItem is MAPIFolder f) explorer.CurrentFolder = f;
            };
            explorer.App.Changed += StoreChanged;
            ((ExplorerEvents_10_Event)explorer).Close += ExplorerClosed;
            FormClosed += (s, e) =>
            {
                explorer.App.Changed -= StoreChanged;
                ((ExplorerEvents_10_Event)explorer).Close -= ExplorerClosed;
                explorer.Close();
            };
            RefreshView();
        }

        /// <summary>May come from any thread: one refresh is queued on the window's thread.</summary>
        void StoreChanged(object sender, EventArgs e)
        {
            if (!IsHandleCreated || IsDisposed || Interlocked.Exchange(ref refreshPending, 1) == 1) return;
            try { BeginInvoke((Action)RefreshView); }
            catch (InvalidOperationException) { }   // the window went away meanwhile
        }

        void ExplorerClosed()
        {
            if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Close);
        }

        void RefreshView()
        {
            Interlocked.Exchange(ref refreshPending, 0);
            if (IsDisposed) return;
            MAPIFolder current = explorer.CurrentFolder;
            Text = "Outlook - " + current.Name;
            updating = true;
            folderList.BeginUpdate();
            folderList.Items.Clear();
            // Only the root's direct subfolders are listed, with just the start and subject of
            // each appointment, where Outlook's explorer shows the whole folder tree and more
            // columns.
            foreach (MAPIFolder f in explorer.App.Root.Folders) folderList.Items.Add(f);
            folderList.SelectedItem = current;
            folderList.EndUpdate();
            updating = false;
            itemList.BeginUpdate();
            itemList.Items.Clear();
            foreach (AppointmentItem a in current.Items)
                itemList.Items.Add(new ListViewItem(new[] { a.Start.ToString("yyyy-MM-dd HH:mm"), a.Subject }));
            itemList.EndUpdate();
        }
    }
}
