using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace TalbeNex
{
	/// <summary>
	/// Settings window: server, login, sync interval (minutes) and restore window (periods of 30
	/// days), kept by Utilitarios under HKCU\Software\WelroNo.
	/// </summary>
	public class FormConnector : Form
	{
		private BdPostgres bd;
		private Utilitarios u = new Utilitarios();

		private Label lblServer;
		private Label lblLogin;
		private Label lblTimesincro;
		private Label lblEspacotempo;
		private TextBox txtServer;
		private TextBox txtLogin;
		private TextBox txtTimesincro;
		private TextBox txtEspacotempo;
		private Button btnSave;
		private Button btnClose;

		public FormConnector(ref BdPostgres bd)
		{
			// The connection is Connect's own, so saving reconnects the add-in itself.
			this.bd = bd;
			InitializeComponent();
			carregar();
		}

		private void InitializeComponent()
		{
			lblServer = novoLabel("lblServer", "Server:", 15);
			txtServer = novaTextBox("txtServer", 12);
			lblLogin = novoLabel("lblLogin", "Login:", 45);
			txtLogin = novaTextBox("txtLogin", 42);
			lblTimesincro = novoLabel("lblTimesincro", "Sync interval (minutes):", 75);
			txtTimesincro = novaTextBox("txtTimesincro", 72);
			lblEspacotempo = novoLabel("lblEspacotempo", "Restore window (x 30 days):", 105);
			txtEspacotempo = novaTextBox("txtEspacotempo", 102);

			btnSave = new Button();
			btnSave.Name = "btnSave";
			btnSave.Text = "Save";
			btnSave.SetBounds(150, 140, 80, 26);
			btnSave.Click += new EventHandler(btnSave_Click);

			btnClose = new Button();
			btnClose.Name = "btnClose";
			btnClose.Text = "Close";
			btnClose.SetBounds(240, 140, 80, 26);
			btnClose.Click += new EventHandler(btnClose_Click);

			this.Text = "TalbeNex Settings";
			this.ClientSize = new Size(340, 180);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.AcceptButton = btnSave;
			this.CancelButton = btnClose;
			this.Controls.AddRange(new Control[] {
				lblServer, txtServer, lblLogin, txtLogin,
				lblTimesincro, txtTimesincro, lblEspacotempo, txtEspacotempo,
				btnSave, btnClose });
		}

		private Label novoLabel(string name, string text, int top)
		{
			Label l = new Label();
			l.Name = name;
			l.Text = text;
			l.SetBounds(10, top, 160, 20);
			return l;
		}

		private TextBox novaTextBox(string name, int top)
		{
			TextBox t = new TextBox();
			t.Name = name;
			t.SetBounds(175, top, 145, 20);
			return t;
		}

		/// <summary>
		/// Fills the boxes with the stored settings; a value not yet stored reads "error" and
		/// shows empty.
		/// </summary>
		private void carregar()
		{
			txtServer.Text = semErro(u.getServerHKCU());
			txtLogin.Text = semErro(u.getLoginHKCU());
			txtTimesincro.Text = semErro(u.getTimesincroHKCU());
			txtEspacotempo.Text = semErro(u.getEspacotempoHKCU());
		}

		private string semErro(string valor)
		{
			if (valor == "error")
				return "";
			return valor;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				string server = txtServer.Text.Trim();
				string login = txtLogin.Text.Trim();
				int timesincro, espacotempo;

				// Nothing is saved unless every field is valid.
				if (server.Length == 0 || login.Length == 0)
				{
					u.escreve("Server and login are required");
					return;
				}
				if (!int.TryParse(txtTimesincro.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out timesincro) || timesincro <= 0)
				{
					u.escreve("The sync interval must be a whole number of minutes above zero");
					return;
				}
				if (!int.TryParse(txtEspacotempo.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out espacotempo))
				{
					u.escreve("The restore window must be a whole number of 30 day periods");
					return;
				}

				u.setServerHKCU(server);
				u.setLoginHKCU(login);
				u.setTimesincroHKCU(timesincro.ToString());
				u.setEspacotempoHKCU(espacotempo.ToString());
				// Connect's timer, Restore and Calendars need a current calendar; the own one is the
				// starting point.
				u.setAssistenteHKCU(login);
			}
			catch (Exception ex)
			{
				u.escreve("error FormConnector save: " + ex.Message);
				return;
			}

			// Reconnects with the new settings and tells whether the server answered.
			try { bd.disconect(); }
			catch (Exception) { }
			try
			{
				bd.connect();
				u.escreve("Connected to the server");
			}
			catch (Exception exc)
			{
				u.escreve(exc.Message);
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
