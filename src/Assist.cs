using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeNex
{
	/// <summary>
	/// Lets a user who assists others pick the calendar to work on: the own one or one of the
	/// calendars the user assists. The choice is stored as the current calendar.
	/// </summary>
	public class Assist : Form
	{
		private string login;
		// Connect passes "strP"; it is only kept.
		private string p;
		private Utilitarios u = new Utilitarios();
		private BdPostgres bd;
		/// <summary>
		/// Owner's login of each entry of lstCalendars, same index.
		/// </summary>
		private List<string> owners = new List<string>();

		private Label lblCalendars;
		private ListBox lstCalendars;
		private Button btnOk;
		private Button btnCancel;

		public Assist(string login, string p)
		{
			this.login = login;
			this.p = p;
			InitializeComponent();

			// The own calendar, with full rights, needs no server.
			owners.Add(login);
			lstCalendars.Items.Add(login + " WALL");

			bd = new BdPostgres();
			try
			{
				bd.connect();
				carregar();
			}
			catch (Exception ex)
			{
				u.escreve("error Assist: " + ex.Message);
			}
		}

		private void InitializeComponent()
		{
			lblCalendars = new Label();
			lblCalendars.Name = "lblCalendars";
			lblCalendars.Text = "Calendars:";
			lblCalendars.SetBounds(10, 10, 260, 20);

			lstCalendars = new ListBox();
			lstCalendars.Name = "lstCalendars";
			lstCalendars.SetBounds(10, 32, 260, 150);

			btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.SetBounds(100, 192, 80, 26);
			btnOk.Click += new EventHandler(btnOk_Click);

			btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.SetBounds(190, 192, 80, 26);
			btnCancel.Click += new EventHandler(btnCancel_Click);

			this.Text = "TalbeNex Calendars";
			this.ClientSize = new Size(280, 230);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			this.Controls.AddRange(new Control[] { lblCalendars, lstCalendars, btnOk, btnCancel });
		}

		/// <summary>
		/// Adds each calendar login assists with the user's permission on it, e.g. "ana READ".
		/// </summary>
		private void carregar()
		{
			DataTable dtAssistants = bd.getAssistente(login);
			for (int i = 0; i < dtAssistants.Rows.Count; i++)
			{
				string owner = dtAssistants.Rows[i].ItemArray.GetValue(0).ToString().Trim();
				DataTable dtpermi = bd.getPermissoes(owner, login);
				string permissao = dtpermi.Rows[0].ItemArray.GetValue(0).ToString().Trim();
				owners.Add(owner);
				lstCalendars.Items.Add(owner + " " + permissao);
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			try
			{
				int i = lstCalendars.SelectedIndex;
				if (i >= 0)
				{
					u.setAssistenteHKCU(owners[i]);
				}
			}
			catch (Exception ex)
			{
				u.escreve("error Assist OK: " + ex.Message);
			}
			this.Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The form's own connection is closed with it.
			try { bd.disconect(); }
			catch (Exception) { }
			base.OnFormClosed(e);
		}
	}
}
