/*
 * These xUnit tests drive the Form1 installer window against a temporary folder, which becomes the
 * current folder and holds ToolsList.xml. Shell scripts placed on PATH stand in for the tools.
 * Each test writes a config with Config and Entry, creates scripts with Tool and shows the window
 * through Run, which answers every message box. It then compares the lines the scripts appended to
 * the log, and the recorded box texts, with the expected ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using InstallerWrapper;
using Xunit;

// The tests change the process-wide current folder and PATH.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Form1Tests : IDisposable
{
	/// <summary>
	/// Captured before the constructor changes them, so Dispose can restore the folder and PATH.
	/// </summary>
	readonly string startFolder = Directory.GetCurrentDirectory();
	readonly string startPath = Environment.GetEnvironmentVariable("PATH");
	/// <summary>
	/// A random name gives each test instance its own folder, which Dispose deletes recursively.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Filled by the timer on the window's thread and read only after that thread is joined.
	/// </summary>
	readonly List<string> messages = new List<string>();

	public Form1Tests()
	{
		Directory.CreateDirectory(Path.Combine(folder, "bin"));
		Directory.SetCurrentDirectory(folder);
		// The colon-separated PATH puts the scripts ahead of any real programs with the same
		// names.
		Environment.SetEnvironmentVariable("PATH", Path.Combine(folder, "bin") + ":" + startPath);
	}

	public void Dispose()
	{
		Directory.SetCurrentDirectory(startFolder);
		Environment.SetEnvironmentVariable("PATH", startPath);
		Directory.Delete(folder, true);
	}

	// Writes a tool on PATH that records its name, folder and arguments in the file log.
	void Tool(string name, string rest = "")
	{
		string path = Path.Combine(folder, "bin", name);
		// Each run adds a line such as "c|<folder>|2 3". The rest text becomes further script
		// lines, so "exec sleep 30" keeps the process alive.
		File.WriteAllText(path, "#!/bin/sh\necho \"" + name + "|$(pwd)|$*\" >> " + Path.Combine(folder, "log") + "\n" + rest);
		// Waiting for chmod ensures the script is executable before the window can start it.
		System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
	}

	void Config(params string[] tools)
	{
		File.WriteAllText("ToolsList.xml", "<tools>" + string.Join("", tools) + "</tools>");
	}

	/// <summary>
	/// Values go into the XML unescaped, so they must not contain quotes, ampersands or angle
	/// brackets.
	/// </summary>
	static string Entry(string name, string command, string parameters, string wait = "true", string change = "false", string dir = "")
	{
		return "<tool name=\"" + name + "\" waitUntilComplete=\"" + wait + "\" changeInstallDir=\"" + change + "\" defaultInstallPath=\"" + dir + "\"><command>" + command + "</command><parameters>" + parameters + "</parameters></tool>";
	}

	string[] Log()
	{
		string log = Path.Combine(folder, "log");
		// A missing log means no tool ran, so the result is empty rather than an exception.
		return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
	}

	static T Find<T>(Form form, string name) where T : Control
	{
		// The search covers nested controls, and indexing the result throws if no control has that
		// name.
		return (T)form.Controls.Find(name, true)[0];
	}

	static Helper HelperOf(Form1 form)
	{
		// Reflection reaches the private helper, so tests can change WAIT_PERIOD and inspect the
		// started process.
		return (Helper)typeof(Form1).GetField("m_helper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	// Shows a Form1 as Main creates it on a thread of its own, then runs act; every message box
	// is recorded and answered No (which closes an OK box too).
	void Run(Action<Form1> act)
	{
		Exception error = null;
		Thread thread = new Thread(() =>
		{
			Form1 form = new Form1();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			try
			{
				timer.Tick += delegate
				{
					foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
					{
						// A form counts as a message box if it has a non-public UIAMessage
						// property. The DialogResult check skips a box already answered on an
						// earlier tick.
						PropertyInfo message = open.GetType().GetProperty("UIAMessage", BindingFlags.NonPublic | BindingFlags.Instance);
						if (message != null && open.Visible && open.DialogResult == DialogResult.None)
						{
							messages.Add((string)message.GetValue(open));
							open.DialogResult = DialogResult.No;
							open.Close();
						}
					}
				};
				timer.Start();
				form.Show();
				act(form);
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				timer.Dispose();
				form.Dispose();
			}
		});
		// Windows Forms needs a single-threaded apartment.
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		// The limit turns a window stuck on a modal box into a test failure instead of a hang.
		Assert.True(thread.Join(20000), "the window did not finish");
		if (error != null)
			throw new Exception("on the window's thread", error);
	}

	[Fact]
	public void StartListsToolsInFileOrderAllChecked()
	{
		Config(Entry("Second", "b", ""), Entry("First", "a", ""));
		Run(form =>
		{
			CheckedListBox list = Find<CheckedListBox>(form, "productListBox");
			Assert.Equal(new[] { "Second", "First" }, list.Items.Cast<string>());
			Assert.Equal(2, list.CheckedItems.Count);
			Assert.Empty(messages);
		});
	}

	[Fact]
	public void StartShowsTheConfigMistakes()
	{
		// The first run has no ToolsList.xml. The messages from both runs accumulate in order.
		Run(form => Assert.False(Find<Button>(form, "Install").Enabled));
		Config();
		Run(form => Assert.Empty(Find<CheckedListBox>(form, "productListBox").Items));
		Assert.Equal(new[] { "ToolsList.xml not found", "No tools listed in config file." }, messages);
	}

	[Fact]
	public void StartRunsCheckedToolsInOrderPastOneThatCannotStart()
	{
		Tool("a");
		Tool("b");
		Tool("c");
		Config(Entry("A", "a", "1"), Entry("Missing", "missing-tool", "/x"), Entry("B", "b", ""), Entry("C", "c", "2 3"));
		Run(form =>
		{
			// Index 2 is B, so B is skipped. Missing fails with a message, and C still runs.
			Find<CheckedListBox>(form, "productListBox").SetItemChecked(2, false);
			Find<Button>(form, "Install").PerformClick();
		});
		Assert.Equal(new[] { "a|" + folder + "|1", "c|" + folder + "|2 3" }, Log());
		Assert.Equal(new[] { "missing-tool /x failed to execute." }, messages);
	}

	[Fact]
	public void StartRunsMsiexecInThePackageFolderThenReturns()
	{
		Tool("msiexec");
		Tool("a");
		Directory.CreateDirectory("sub");
		Config(Entry("Package", Path.Combine(folder, "bin", "msiexec"), "/i sub\\pkg.msi /qn"), Entry("A", "a", ""));
		Run(form => Find<Button>(form, "Install").PerformClick());
		// The package is run from its own sub folder and the path is cut down to the file name.
		Assert.Equal(new[] { "msiexec|" + folder + "/sub|/i pkg.msi /qn", "a|" + folder + "|" }, Log());
		Assert.Empty(messages);
	}

	[Fact]
	public void StartEndsAToolThatOutlastsTheWaitPeriod()
	{
		Tool("slow", "exec sleep 30");
		Config(Entry("Slow", "slow", "x"));
		Run(form =>
		{
			// Lowered to 500 so the script's 30-second sleep outlasts it.
			HelperOf(form).WAIT_PERIOD = 500;
			Find<Button>(form, "Install").PerformClick();
			Assert.True(HelperOf(form).process.HasExited);
		});
		Assert.Equal(new[] { "slow x failed to execute." }, messages);
	}

	[Fact]
	public void StartAnsweredNoKeepsTheDefaultInstallFolder()
	{
		Tool("a");
		Tool("msiexec");
		Config(Entry("A", "a", "1 2", change: "true", dir: "/opt/app"), Entry("Package", "msiexec", "/x pkg.msi /qn", change: "true", dir: "/opt/pkg"),
			Entry("Path", Path.Combine(folder, "bin", "msiexec"), "/i pkg.msi /qn", change: "true", dir: "/opt/pkg"));
		Run(form => Find<Button>(form, "Install").PerformClick());
		Assert.Equal(new[] { "a|" + folder + "|/opt/app", "msiexec|" + folder + "|/x pkg.msi /qn", "msiexec|" + folder + "|/i pkg.msi /qn" }, Log());
		// The three No answers keep the default folders. A's arguments become /opt/app, while both
		// msiexec entries keep their parameters.
		Assert.Equal(3, messages.Count);
	}

	[Fact]
	public void ExitEndsTheRunningTool()
	{
		Tool("slow", "exec sleep 30");
		// With no waiting, the click returns while the script still sleeps, so Cancel must end it.
		Config(Entry("Slow", "slow", "", wait: "false"));
		Run(form =>
		{
			Find<Button>(form, "Install").PerformClick();
			System.Diagnostics.Process process = HelperOf(form).process;
			Assert.False(process.HasExited);
			Find<Button>(form, "Cancel").PerformClick();
			Assert.True(process.WaitForExit(5000));
		});
	}
}
