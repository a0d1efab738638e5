using System.Drawing;
using System.Windows.Forms;

namespace DBImportLibrary
{
	/// <summary>
	/// Small window without frame that asks the user to wait while the database is updated. Only one
	/// is shown at a time; HideWaitForm closes it.
	/// </summary>
	public class WaitForm : Form
	{
		private static WaitForm _instance;

		public WaitForm()
		{
			FormBorderStyle = FormBorderStyle.FixedSingle;
			ControlBox = false;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(360, 80);
			Text = "Bitte warten";
			Controls.Add(new Label
			{
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter,
				Text = "Die Datenbank wird aktualisiert. Bitte warten ..."
			});
		}

		public static void ShowWaitForm()
		{
			if (_instance != null) return;
			_instance = new WaitForm();
			_instance.Show();
			_instance.Refresh();
		}

		public static void HideWaitForm()
		{
			if (_instance == null) return;
			_instance.Close();
			_instance.Dispose();
			_instance = null;
		}
	}
}
