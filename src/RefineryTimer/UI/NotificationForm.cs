using System;
using System.Drawing;
using System.Windows.Forms;

namespace RefineryTimer.UI
{
	/// <summary>
	/// Borderless topmost alert that shows without taking the focus from the game and closes itself
	/// after the given time. An accent bar tells the alert before the end from the ready alert.
	/// </summary>
	public class NotificationForm : Form
	{
		private const int ScreenMargin = 10;
		private readonly Label _messageLabel;
		private readonly Panel _accentPanel;
		private readonly Timer _closeTimer;

		public NotificationForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(460, 80);
			BackColor = Color.FromArgb(45, 45, 48);
			ForeColor = Color.Gainsboro;

			_accentPanel = new Panel { Dock = DockStyle.Left, Width = 8 };
			_messageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 10, 0), Font = new Font("Segoe UI", 11, FontStyle.Bold) };
			Controls.Add(_messageLabel);
			Controls.Add(_accentPanel);

			_closeTimer = new Timer();
			_closeTimer.Tick += (s, e) => Close();
			FormClosed += (s, e) => _closeTimer.Dispose();
		}

		protected override bool ShowWithoutActivation => true;

		/// <summary>
		/// Places the alert in the screen's working area at "TopLeft", "TopRight" or, for any other
		/// value, "TopCenter".
		/// </summary>
		public void ShowNotification(string message, int durationSeconds, Screen screen, string position, bool isPreNotification)
		{
			_messageLabel.Text = message;
			_accentPanel.BackColor = isPreNotification ? Color.Orange : Color.LightGreen;

			Rectangle area = screen.WorkingArea;
			int top = area.Top + ScreenMargin;
			switch (position)
			{
				case "TopLeft":
					Location = new Point(area.Left + ScreenMargin, top);
					break;
				case "TopRight":
					Location = new Point(area.Right - Width - ScreenMargin, top);
					break;
				default:
					Location = new Point(area.Left + (area.Width - Width) / 2, top);
					break;
			}

			_closeTimer.Interval = Math.Max(1, durationSeconds) * 1000;
			_closeTimer.Start();
			Show();
		}
	}
}
