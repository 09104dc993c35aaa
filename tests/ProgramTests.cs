/*
 * Runs the built insfonts.exe as a child process, with the test's own temporary folder as its
 * working folder and the windir variable pointed at a second temporary folder that already holds
 * an empty fonts subfolder. Each test first lays out font files copied from the system DejaVu
 * fonts, then calls Run and checks two things: the trimmed text the program printed, and the files
 * it left in both folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace insfonts.Tests
{
	// Runs the built insfonts.exe under Mono, as its users do, in a fresh folder with windir in another.
	public class ProgramTests
	{
		const string DejaVu = "/usr/share/fonts/truetype/dejavu/";
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own pair of temporary
		/// folders.
		/// </summary>
		string folder = Directory.CreateTempSubdirectory().FullName;
		string windir = Directory.CreateTempSubdirectory().FullName;

		public ProgramTests() {
			Directory.CreateDirectory(Path.Combine(windir, "fonts"));
		}

		string Run() {
			// The exe is found by climbing four folders up from the test output folder into the
			// program's Debug build output.
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/insfonts.exe"));
			start.WorkingDirectory = folder;
			start.RedirectStandardOutput = true;
			start.Environment["windir"] = windir;
			// Asks Mono to map Windows-style paths, including their letter case and separators,
			// onto this file system.
			start.Environment["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(start)) {
				// The process is killed before the assert, so a program that hangs does not
				// outlive the test, which then fails after waiting 30 seconds.
				bool exited = process.WaitForExit(30000);
				if (!exited) {
					process.Kill();
				}
				Assert.True(exited, "insfonts did not close itself");
				// Trim drops the trailing newline, so the tests compare only the printed code,
				// such as "0".
				return process.StandardOutput.ReadToEnd().Trim();
			}
		}

		string AddFont(string name, string subfolder) {
			// An empty subfolder puts the font directly in the working folder, and the returned
			// path lets a test check later whether the source file was removed.
			string path = Path.Combine(folder, subfolder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Copy(DejaVu + name, path);
			return path;
		}

		[Fact]
		public void InstallsEveryFontBelowTheFolder() {
			string sans = AddFont("DejaVuSans.ttf", "");
			string serif = AddFont("DejaVuSerif.ttf", "sub");
			// A different file already sits under the same name in fonts, so the byte comparison
			// below shows that it gets overwritten.
			File.WriteAllText(Path.Combine(windir, "fonts", "DejaVuSans.ttf"), "older copy");

			Assert.Equal("0", Run());
			Assert.Equal(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"), File.ReadAllBytes(Path.Combine(windir, "fonts", "DejaVuSans.ttf")));
			Assert.Equal(File.ReadAllBytes(DejaVu + "DejaVuSerif.ttf"), File.ReadAllBytes(Path.Combine(windir, "fonts", "DejaVuSerif.ttf")));
			string[] ini = File.ReadAllLines(Path.Combine(windir, "win.ini"));
			// win.ini must hold exactly these three lines in this order, with the top-level font
			// before the one in the subfolder.
			Assert.Equal(new[] { "[fonts]", "DejaVu Sans (TrueType)=DejaVuSans.ttf", "DejaVu Serif (TrueType)=DejaVuSerif.ttf" }, ini);
			Assert.False(File.Exists(sans) || File.Exists(serif));
		}

		[Fact]
		public void ReportsNothingToInstall() {
			Assert.Equal("1", Run());
			// GetFiles counts only files, so the fonts folder made by the constructor does not
			// count, and the program must not have created win.ini either.
			Assert.Empty(Directory.GetFiles(windir, "*", SearchOption.AllDirectories));
		}

		[Fact]
		public void KeepsAFileThatIsNotAFont() {
			AddFont("DejaVuSans.ttf", "");
			string broken = Path.Combine(folder, "sub", "broken.ttf");
			Directory.CreateDirectory(Path.GetDirectoryName(broken));
			File.WriteAllText(broken, "not a font");

			// One good font together with one unreadable file gives "2", and the unreadable file
			// stays where it was.
			Assert.Equal("2", Run());
			Assert.True(File.Exists(broken));
		}
	}
}
