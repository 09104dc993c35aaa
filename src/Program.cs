/*
 * Installs TrueType fonts found under the current directory. Main collects every .ttf file in that
 * directory tree and copies each one into the Windows fonts folder. It registers the copy with
 * GDI, broadcasts WM_FONTCHANGE and, when the broadcast returns 1, records the font in the "fonts"
 * profile section and deletes the source file. It then shows a taskbar notification for the
 * outcome and blocks in a hidden dialog until a timer posts WM_CLOSE to that dialog.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Text;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using CustomUIControls;

namespace insfonts
{
	class Program
	{
		const int WM_FONTCHANGE = 0x001D;
		const int HWND_BROADCAST = 0xffff;
		public const int WM_CLOSE = 0x0010;
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern int WriteProfileString(string lpszSection, string lpszKeyName, string lpszString);
		[DllImport("user32.dll")]
		public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
		[DllImport("User32.DLL")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("User32.dll",CharSet=CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName,string lpWindowName);
        [DllImport("User32.dll",CharSet=CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd,int msg,IntPtr wParam,IntPtr lParam);
		[DllImport("gdi32")]
		public static extern int AddFontResource(string lpFileName);
		[DllImport("gdi32")]
		public static extern int RemoveFontResource(string lpFileName);

		static void Main(string[] args)
		{
			
			// The folder comes from the windir variable, so a windir of C:\Windows gives
			// C:\Windows\fonts.
			string fontpath = Environment.GetEnvironmentVariable("windir") + "\\fonts";
			int added = 0;
			int ret = 0;
			// The outcome code picks the message at the end: 0 means installed, 1 means no .ttf
			// was found, and 2 means at least one file threw during install.
			int error = 0;
			
			string fontpat = "*.ttf";
			string path = Directory.GetCurrentDirectory();
			ArrayList MyFiles = new ArrayList();
			DirectoryInfo di = new DirectoryInfo(path);
			GetFiles(di, fontpat, ref MyFiles);
			if (MyFiles.Count == 0) {
				error = 1;
			} else {
				foreach (string path_s in MyFiles) {
					string filename = Path.GetFileName(path_s);
					string path_d = fontpath + "\\" + filename;
					string path_test = @"C:\LORNERIA_FontClient\temp\" + filename + ".tmp";

					// A same-named font already in the fonts folder is unloaded first so the copy
					// can overwrite it; the broadcast goes out only when the removal succeeded.
					if (File.Exists(path_d)) {
						if (RemoveFontResource(path_d) != 0) {
							SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0, 0);
						}
					}

					try {
						File.Copy(path_s, path_d, true);
						string font_name;
						// The copied file is loaded only to read its family name, so a family
						// "Foo" becomes the key "Foo (TrueType)".
						using (PrivateFontCollection pfcColl = new PrivateFontCollection()) {
							pfcColl.AddFontFile(path_d);
							font_name = pfcColl.Families[0].Name + " (TrueType)";
						}

						added = AddFontResource(path_d);
						ret = SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0, 0);
						
						// The profile entry and the source deletion depend only on the broadcast
						// result, not on the value AddFontResource returned.
						if (ret == 1) {
							WriteProfileString("fonts", font_name, filename);
							File.Delete(path_s);
						}
						
						// A successful file leaves an earlier failure (2) standing.
						if (error != 2) {
							error = 0;
						}

					} catch (Exception) {
						// After any exception the destination path is still registered, and it may
						// hold the earlier copy if File.Copy was what failed.
						added = AddFontResource(path_d);
						ret = SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0, 0);
						error = 2;
					}
				}
			}
			string infotitle = "";
			string infotext = "";
			if (error == 0) {
				infotitle = "新訊息";
				infotext = "更新後的字型安裝成功！";
			}

			if (error == 1) {
				infotitle = "字型更新訊息";
				infotext = "沒有需要更新的字型！";
			}

			if (error == 2) {
				infotitle = "錯誤訊息";
				infotext = "字型使用中無法更新！";
			}

			Console.WriteLine(error); 
			ShowInfo(Resource1.skin2, Resource1.close, infotitle, infotext);
			// The timer has to start before WaitMoment because ShowDialog blocks; its tick runs on
			// the dialog's message loop and closes that dialog after 6 seconds, which lets Main
			// return.
			StartKiller(6);
			WaitMoment();
		}

		public static void ShowInfo(Bitmap backimg, Bitmap closeimg, string title, string infotext) {
			TaskbarNotifier taskbarNotifier1 = new TaskbarNotifier();
			taskbarNotifier1.TransparencyKey = Color.FromArgb(255, 0, 255);
			taskbarNotifier1.SetBackgroundBitmap(backimg, Color.FromArgb(0, 0, 0));
			taskbarNotifier1.SetCloseBitmap(closeimg, Color.FromArgb(255, 0, 255), new Point(280, 57));
			// These pixel rectangles place the title and text on the background bitmap, and
			// magenta (255, 0, 255) is drawn as transparent.
			taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
			taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
			taskbarNotifier1.CloseClickable = false;
			taskbarNotifier1.TitleClickable = false;
			taskbarNotifier1.ContentClickable = false;
            taskbarNotifier1.KeepVisibleOnMousOver = true;
            taskbarNotifier1.ReShowOnMouseOver = false;
			taskbarNotifier1.Show(title, infotext, 300, 10000, 300);
		}

		/// <summary>
		/// The form's Text ".." is what KillMessageBox searches for, so changing it leaves this
		/// dialog open.
		/// </summary>
		public static void WaitMoment() {
			Form f = new Form();
			f.Text = "..";
			f.Size = new System.Drawing.Size(200, 125);
			f.FormBorderStyle = FormBorderStyle.None;
			f.WindowState = FormWindowState.Minimized;
			int screenWidth = Screen.PrimaryScreen.WorkingArea.Size.Width - 200;
			int screenHeight = Screen.PrimaryScreen.WorkingArea.Size.Height - 125;
			f.SetDesktopLocation(screenWidth, screenHeight);
			f.Location = new System.Drawing.Point(screenWidth, screenHeight);
			f.Width = 200;
			f.Height = 125;
			f.ShowInTaskbar = false;
			f.ShowDialog();
		}

		/// <summary>
		/// Returns 0 only when File.Delete throws; the result of RemoveFontResource is ignored.
		/// </summary>
		public static int removeFont(string FontFilePathName) {
			RemoveFontResource(FontFilePathName);
			try {
				File.Delete(FontFilePathName);
				SendMessage(HWND_BROADCAST, WM_FONTCHANGE, 0, 0);
			} catch (Exception) {
				return 0;
			}
			return 1;
		}

		private static void StartKiller(int second) {
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			// The interval is in milliseconds, so 6 seconds gives 6000.
			timer.Interval = second * 1000;
			timer.Tick += new EventHandler(Timer_Tick);
			//  启用定时器
			timer.Start();
		}

		private static void Timer_Tick(object sender, EventArgs e) {
			// The timer is stopped after its first tick, which makes it fire only once.
			KillMessageBox();
			// 关闭定时器
			((System.Windows.Forms.Timer) sender).Stop();
		}

		private static void KillMessageBox() {
			IntPtr ptr = FindWindow(null, "..");
			if (ptr != IntPtr.Zero) {
				PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
			}
		}

		public static bool IsAdministrator() {
			System.Security.Principal.WindowsIdentity current = System.Security.Principal.WindowsIdentity.GetCurrent();
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(current);
			return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// Matching files in this directory are appended first, then each subdirectory is searched
		/// recursively into the same list.
		/// </summary>
		public static void GetFiles(DirectoryInfo di, string searchPattern, ref ArrayList MyFiles) {
			FileInfo[] files = di.GetFiles(searchPattern);
			for (int i = 0; i < files.Length; i++) {
				MyFiles.Add(files[i].FullName);
			}
			DirectoryInfo[] dirs = di.GetDirectories();
			for (int i = 0; i < dirs.Length; i++) {
				GetFiles(dirs[i], searchPattern, ref MyFiles);
			}
		}
	}
}
