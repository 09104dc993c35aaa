// Stand-in for the third-party CustomUIControls.TaskbarNotifier popup: only the members that Program.ShowInfo uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomUIControls
{
	public class TaskbarNotifier : Form
	{
		public Rectangle TitleRectangle { get; set; }
		public Rectangle ContentRectangle { get; set; }
		public bool CloseClickable { get; set; }
		public bool TitleClickable { get; set; }
		public bool ContentClickable { get; set; }
		public bool KeepVisibleOnMousOver { get; set; }
		public bool ReShowOnMouseOver { get; set; }

		Bitmap background;
		Bitmap closeBitmap;
		Point closeLocation;
		string titleText;
		string contentText;
		Timer timer = new Timer();
		// Phase 0 comes in, 1 stays, 2 goes; each lasts times[phase] ms from phaseStart.
		int[] times;
		int phase;
		int phaseStart;

		public TaskbarNotifier() {
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			timer.Interval = 10;
			timer.Tick += new EventHandler(Timer_Tick);
		}

		protected override bool ShowWithoutActivation {
			get { return true; }
		}

		public void SetBackgroundBitmap(Bitmap image, Color transparencyColor) {
			background = image;
			background.MakeTransparent(transparencyColor);
			Size = image.Size;
		}

		public void SetCloseBitmap(Bitmap image, Color transparencyColor, Point position) {
			closeBitmap = image;
			closeBitmap.MakeTransparent(transparencyColor);
			closeLocation = position;
		}

		public void Show(string title, string content, int timeToShow, int timeToStay, int timeToHide) {
			titleText = title;
			contentText = content;
			times = new int[] { timeToShow, timeToStay, timeToHide };
			Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width, Screen.PrimaryScreen.WorkingArea.Bottom);
			Begin(0);
			Show();
			timer.Start();
		}

		void Begin(int next) {
			phase = next;
			phaseStart = Environment.TickCount;
		}

		void Timer_Tick(object sender, EventArgs e) {
			bool mouseOver = Bounds.Contains(Cursor.Position);
			if (phase == 2 && mouseOver && ReShowOnMouseOver) {
				Begin(1);
			} else if (Environment.TickCount - phaseStart >= times[phase] && !(phase == 1 && mouseOver && KeepVisibleOnMousOver)) {
				if (phase == 2) {
					timer.Stop();
					Hide();
					return;
				}
				Begin(phase + 1);
			}
			int part = Height * Math.Min(Environment.TickCount - phaseStart, times[phase]) / Math.Max(times[phase], 1);
			Top = Screen.PrimaryScreen.WorkingArea.Bottom - (phase == 0 ? part : phase == 1 ? Height : Height - part);
		}

		protected override void OnPaint(PaintEventArgs e) {
			e.Graphics.Clear(TransparencyKey);
			e.Graphics.DrawImage(background, 0, 0);
			e.Graphics.DrawImage(closeBitmap, closeLocation);
			e.Graphics.DrawString(titleText, Font, Brushes.Black, TitleRectangle);
			e.Graphics.DrawString(contentText, Font, Brushes.Black, ContentRectangle);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			if (CloseClickable && new Rectangle(closeLocation, closeBitmap.Size).Contains(e.Location)) {
				timer.Stop();
				Hide();
			}
		}
	}
}
