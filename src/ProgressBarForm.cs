using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalbeNex
{
	/// <summary>
	/// Small window with the sync progress bar. Connect.sincroGestorParaOutlook sets pBar up,
	/// shows the form, steps the bar and disposes both.
	/// </summary>
	public class ProgressBarForm : Form
	{
		public ProgressBar pBar;

		public ProgressBarForm()
		{
			pBar = new ProgressBar();
			pBar.SetBounds(40, 56, 208, 10);

			this.Text = "TalbeNex";
			this.ClientSize = new Size(288, 100);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Controls.Add(pBar);
		}
	}
}
