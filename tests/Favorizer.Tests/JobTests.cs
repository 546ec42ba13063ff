/*
 * Runs every job through a real, shown Form1 the way a user would. Each test seeds a favorites
 * folder and the saved registry order through FavoritesSeed, then sets controls found by name. It
 * clicks buttons and pumps the message loop until the status label reports the result, then reads
 * the written file. Site objects take a content type and a body and expose Url and a Requests
 * count, which lets the icon tests check what was fetched. Modal dialogs are found and closed by a
 * timer that runs inside their message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the window's message queue.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Favorizer.Tests
{
	/// <summary>
	/// Each job through the main window, as a user would run it.
	/// </summary>
	public class JobTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own favorites and
		/// output folders.
		/// </summary>
		private readonly string _favorites = NewFolder();
		private readonly string _output = Path.Combine(NewFolder(), "favorites.html");
		private readonly Form1 _form = new Form1();

		public JobTests()
		{
			// Showing the form creates its window handle, which the worker's Invoke calls and
			// DoEvents need.
			_form.Show();
		}

		public void Dispose()
		{
			_form.Dispose();
		}

		[Fact]
		public void ExportKeepsTheSavedOrder()
		{
			FavoritesSeed.WriteSample(_favorites, "http://localhost:1/", "http://localhost:2/");

			string html = Export("rbIEExport", false);

			List<string> names = Regex.Matches(html, "<H3>(.*?)</H3>|\">(.*?)</A>").Cast<Match>()
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
			// Root items follow the saved order, and Work's contents, Wiki then Tracker, are
			// listed right after its header. Unsorted has no root entry, so it sorts after every
			// ordered item.
			Assert.Equal(new[] { "Search", "Work", "Wiki", "Tracker", "Work folder", "Plain", "News", "No Address", "Unsorted" }, names.Take(9));
			// A folder with no saved order keeps all its items.
			Assert.Equal(new[] { "Music", "Recipes" }, names.Skip(9).OrderBy(n => n));
			// The .url file with no URL= line gives an empty href instead of being dropped.
			Assert.Contains("<A HREF=\"\">No Address</A>", html);
		}

		[Fact]
		public void IconsAreFetchedOncePerSiteAndKeptOnlyWhenTheyAreNoText()
		{
			byte[] icon = { 0, 0, 1, 0, 42 };
			using (Site iconSite = new Site("image/x-icon", icon))
			using (Site textSite = new Site("text/html", Encoding.ASCII.GetBytes("<html>Not found</html>")))
			{
				// Disposed before use, so fetching from D's host fails and exercises the fallback
				// icon.
				Site closed = new Site("text/html", new byte[0]);
				closed.Dispose();
				FavoritesSeed.Start(_favorites);
				FavoritesSeed.WriteUrl(Path.Combine(_favorites, "A.url"), iconSite.Url + "a/");
				FavoritesSeed.WriteUrl(Path.Combine(_favorites, "B.url"), iconSite.Url + "b");
				FavoritesSeed.WriteUrl(Path.Combine(_favorites, "Sub", "C.url"), textSite.Url);
				FavoritesSeed.WriteUrl(Path.Combine(_favorites, "D.url"), closed.Url);

				string html = Export("rbCollapsing", true);

				// A and B share one host, so a single request shows that the icon is fetched once
				// per site.
				Assert.Equal(1, iconSite.Requests);
				// The icon file is named from the URL authority with dots turned into underscores,
				// with the port kept.
				string iconName = new Uri(iconSite.Url).Authority.Replace(".", "_") + ".ico";
				Assert.Equal(icon, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(_output), iconName)));
				Assert.Contains("src=\"" + iconName + "\">&nbsp;A</A>", html);
				Assert.Contains("src=\"" + iconName + "\">&nbsp;B</A>", html);
				// C's host answers text/html and D's host is closed, so both fall back to the
				// generic link icon.
				Assert.Contains("src=\"GenericLinkIcon.png\">&nbsp;C</A>", html);
				Assert.Contains("src=\"GenericLinkIcon.png\">&nbsp;D</A>", html);
				Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(_output), "GenericLinkIcon.png")));
				Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(_output), "GenericFolderIcon.png")));
			}
		}

		[Fact]
		public void ExportsThroughATemplateFile()
		{
			FavoritesSeed.Start(_favorites);
			FavoritesSeed.WriteUrl(Path.Combine(_favorites, "Sub", "Site.url"), "http://localhost/?a=1&b=2");
			string templateFile = Path.Combine(NewFolder(), "template.txt");
			File.WriteAllText(templateFile, "<folder><rootheader>Top</rootheader><folderheader>[<foldername/>]</folderheader>" +
				"(<subfolder/>)<item><linkname/>=<linkurl/>;</item></folder>");
			Get<TextBox>("txtTemplateFile").Text = templateFile;

			// The expected text puts the subfolder header in brackets and nested content inside
			// the parentheses, and it writes the URL's '&' as "&amp;".
			Assert.Equal("Top([Sub](Site=http://localhost/?a=1&amp;b=2;))", Export("rbCustom", true));
		}

		[Fact]
		public void CancelStopsAWaitingDownload()
		{
			// A Site built with nulls never answers, so the icon download stays waiting until
			// Cancel.
			using (Site silent = new Site(null, null))
			{
				FavoritesSeed.Start(_favorites);
				FavoritesSeed.WriteUrl(Path.Combine(_favorites, "Slow.url"), silent.Url);
				Get<RadioButton>("rbCollapsing").Checked = true;
				Get<CheckBox>("chkIcons").Checked = true;
				Get<TextBox>("txtOutputFile").Text = _output;
				Get<Button>("btnExport").PerformClick();
				// The status starts with the site's URL only once the worker is busy with that
				// download, so the Cancel below arrives mid-request.
				PumpUntil(() => Get<Label>("lblStatus").Text.StartsWith(silent.Url));

				Get<Button>("btnCancel").PerformClick();

				Assert.Equal("Cancelled", Get<Label>("lblStatus").Text);
				Assert.True(Get<Button>("btnExport").Enabled);
				// The earlier wait on lblStatus shows that Cancel blocked until the worker had
				// stopped, and no output file was written.
				Assert.False(File.Exists(_output));
			}
			// A fresh export after Cancel still works, so the cancelled run left the form
			// reusable.
			Assert.Contains("Slow", Export("rbIEExport", false));
		}

		[Fact]
		public void AboutShowsVersionAndCopyright()
		{
			Assembly program = typeof(Form1).Assembly;
			Version version = program.GetName().Version;
			string version1 = null, copyright = null;

			// The handler must be armed before the click, because ShowDialog blocks until the
			// timer closes the dialog.
			WhenDialogOpens(about =>
			{
				version1 = about.Controls.Find("lblVersion", true)[0].Text;
				copyright = about.Controls.Find("lblCopyright", true)[0].Text;
			});
			Get<Button>("btnAbout").PerformClick();

			// Only Major and Minor are expected, for example 2.1 gives "Version 2.1".
			Assert.Equal(string.Format("Version {0}.{1}", version.Major, version.Minor), version1);
			Assert.Equal(((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(program, typeof(AssemblyCopyrightAttribute))).Copyright, copyright);
		}

		[Fact]
		public void DebugDumpsWriteTheRawAndParsedOrder()
		{
			// C:\temp is a folder named "C:" here, in the working folder.
			if (Directory.Exists("C:"))
				Directory.Delete("C:", true);
			// Creating the folder first ensures the dumps have somewhere to write.
			Directory.CreateDirectory("C:/temp");
			FavoritesSeed.WriteSample(_favorites, "http://localhost:1/", "http://localhost:2/");
			// An order key with no Order value should appear in the raw dump as its name followed
			// by a blank line.
			Registry.CurrentUser.CreateSubKey(FavoritesSeed.ORDER_ROOT + @"\Unsorted").Close();

			// Each dump shows a message box, which the empty handler simply closes.
			WhenDialogOpens(box => { });
			Get<Button>("btnDumpBinary").PerformClick();
			WhenDialogOpens(box => { });
			Get<Button>("btnDumpParsed").PerformClick();

			string raw = File.ReadAllText("C:/temp/order-0.txt");
			// The first order bytes are the header ints 8 and 2 that WriteOrder writes, in
			// little-endian form.
			Assert.Contains(@"\menuorder\favorites" + "\r\n08 00 00 00  02 00 00 00 ........\r\n", raw.ToLower());
			Assert.Contains(@"\menuorder\favorites\work" + "\r\n", raw.ToLower());
			// A key without saved order shows its name alone.
			Assert.Contains(@"\menuorder\favorites\unsorted" + "\r\n\r\n", raw.ToLower());
			string parsed = File.ReadAllText("C:/temp/orderParsed-0.txt");
			Assert.Contains("name     : Work folder.lnk", parsed);
			Assert.Contains("count  : 2", parsed);

			// With no saved order at all the dump is empty.
			Registry.CurrentUser.DeleteSubKeyTree(FavoritesSeed.ORDER_ROOT);
			File.Delete("C:/temp/order-0.txt");
			WhenDialogOpens(box => { });
			Get<Button>("btnDumpBinary").PerformClick();
			// After the whole order tree is deleted, the raw dump is written but stays empty.
			Assert.Equal("", File.ReadAllText("C:/temp/order-0.txt"));
		}

		[Fact]
		public void ShortcutToAFolderBecomesAFileLinkWithTheFolderIcon()
		{
			string target = NewFolder();
			FavoritesSeed.Start(_favorites);
			FavoritesSeed.WriteLnk(Path.Combine(_favorites, "Projects.lnk"), target);

			string html = Export("rbCollapsing", false);

			Assert.Contains("<A HREF=\"file:///" + target.Replace('\\', '/') + "\"><img width=16 height=16 border=0 src=\"GenericFolderIcon.png\">&nbsp;Projects</A>", html);
		}

		private static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "favorizer-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		private T Get<T>(string name) where T : Control
		{
			// The search is recursive, so controls inside grpTemplate, such as the radio buttons,
			// are found too.
			return (T)_form.Controls.Find(name, true)[0];
		}

		private string Export(string template, bool icons)
		{
			Get<RadioButton>(template).Checked = true;
			Get<CheckBox>("chkIcons").Checked = icons;
			Get<TextBox>("txtOutputFile").Text = _output;
			Get<Button>("btnExport").PerformClick();
			// The status text is set by ThreadFinished after WriteFile, so the file is complete
			// when the wait ends.
			PumpUntil(() => Get<Label>("lblStatus").Text == "Exported to " + _output);
			return File.ReadAllText(_output);
		}

		private void PumpUntil(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				// The test fails after 30 seconds, and the message carries the last status text.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out: " + Get<Label>("lblStatus").Text);
				Application.DoEvents();
				// The short sleep keeps the loop from spinning at full speed between message
				// pumps.
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Hands the next modal dialog to inspect, then closes it.
		/// </summary>
		private void WhenDialogOpens(Action<Form> inspect)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += (sender, e) =>
			{
				// The target is the first visible form other than the main window. While none is
				// open the tick returns and waits for the next one.
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form && f.Visible);
				if (dialog == null)
					return;
				// The timer is disposed before inspect runs, so one call handles exactly one
				// dialog.
				timer.Dispose();
				inspect(dialog);
				dialog.Close();
			};
			timer.Start();
		}
	}
}
