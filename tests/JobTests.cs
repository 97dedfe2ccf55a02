/*
 * Runs ToolBoxInstaller.exe as a separate mono process for each switch and judges it by two
 * things: the toolbox file it leaves, read back as one '|'-joined string, and the number of
 * message boxes it opened. The boxes are found by polling xdotool for new top-level windows and
 * pressing Return on each. The constructor runs before every test, so each test starts with both
 * libraries and components.config in place and no toolbox. RuleTests reuses Answering and Toolbox.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

// The jobs share the output folder and its toolbox file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job: ToolBoxInstaller.exe run with its switch in the tests' output folder, beside the
/// Visual Studio stand-in and libole32.so, with a components.config of two control libraries.
/// </summary>
public class JobTests
{
    public static string Folder = AppDomain.CurrentDomain.BaseDirectory;
    public static string ToolboxFile = Path.Combine(Folder, "toolbox.txt");
    /// <summary>
    /// These are the lines of toolbox.txt: the tab, the Pointer that creating a tab adds, Gauge
    /// from Gauges.dll, then the two Buttons.dll controls.
    /// </summary>
    const string Installed = "Quick Objects|\tPointer|\tGauge|\tRoundButton|\tFlatButton";

    public JobTests()
    {
        // One library in a subfolder, one with two controls.
        Compile("lib/Gauges.dll", "public class Gauge : System.ComponentModel.Component {}");
        Compile("Buttons.dll", "public class RoundButton : System.ComponentModel.Component {} public class FlatButton : System.ComponentModel.Component {}");
        File.WriteAllText(Path.Combine(Folder, "components.config"),
            "<Components><Component controls=\"Gauge\" assembly=\"Gauges\" assemblypath=\"lib\\Gauges.dll\" />" +
            "<Component controls=\"RoundButton;FlatButton\" assembly=\"Buttons\" assemblypath=\"Buttons.dll\" /></Components>");
        // With no toolbox file the Dte starts with no tabs, so every test begins from an empty
        // toolbox.
        File.Delete(ToolboxFile);
    }

    [Fact]
    public void InstallPutsEachControlOnTheTabOnce()
    {
        Assert.Equal(0, Run("/install"));
        Assert.Equal(Installed, Toolbox());
        // A second install, here with /I, must leave the same lines and show no box, so installing
        // again adds no duplicate items.
        Assert.Equal(0, Run("/I"));
        Assert.Equal(Installed, Toolbox());
    }

    [Fact]
    public void UninstallTakesTheControlsAndTheTabOff()
    {
        Run("/install");
        // WriteAllLines ended the file with a newline, so this adds a separate tab that uninstall
        // must leave alone.
        File.AppendAllText(ToolboxFile, "General\n\tPointer\n");
        // The item count, then the deleted tab.
        Assert.Equal(2, Run("/U"));
        Assert.Equal("General|\tPointer", Toolbox());
    }

    [Fact]
    public void AnUnknownSwitchShowsTheUsageOnly()
    {
        Run("/install");
        Assert.Equal(1, Run("/x"));
        Assert.Equal(Installed, Toolbox());
    }

    [Fact]
    public void WithoutVisualStudioTheErrorIsLoggedBesideTheExe()
    {
        string standIn = Path.Combine(Folder, "VisualStudioStandIn.dll");
        // Earlier logs are deleted so that Assert.Single sees only this run's log.
        foreach (string log in Directory.GetFiles(Folder, "ToolBoxInstaller_*_log.txt"))
            File.Delete(log);
        // With the Dte DLL moved away the installer can't get its Visual Studio object; the
        // finally block puts the DLL back for the later tests, which run one at a time.
        File.Move(standIn, standIn + ".off");
        try
        {
            Assert.Equal(1, Run("/install"));
        }
        finally
        {
            File.Move(standIn + ".off", standIn);
        }
        string[] logs = Directory.GetFiles(Folder, "ToolBoxInstaller_*_log.txt");
        Assert.StartsWith("INSTALL: ", File.ReadAllText(Assert.Single(logs)));
    }

    public static string Toolbox()
    {
        return string.Join("|", File.ReadAllLines(ToolboxFile));
    }

    static void Compile(string library, string source)
    {
        string path = Path.Combine(Folder, library);
        // An existing library is kept, so compiling happens once per output folder rather than
        // before every test.
        if (File.Exists(path))
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // System.dll is referenced for System.ComponentModel.Component, and any compile error
        // fails the test.
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new string[] { "System.dll" }, path), source);
        Assert.Empty(results.Errors);
    }

    /// <summary>
    /// Runs ToolBoxInstaller.exe with the argument and gives the number of message boxes it showed.
    /// </summary>
    static int Run(string argument)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "ToolBoxInstaller.exe " + argument);
        start.UseShellExecute = false;
        start.WorkingDirectory = Folder;
        return Answering(delegate { Process.Start(start).WaitForExit(); });
    }

    /// <summary>
    /// Runs the action while pressing Return on each window that it opens, and gives the number of
    /// those windows.
    /// </summary>
    public static int Answering(ThreadStart action)
    {
        List<string> before = Windows();
        List<string> boxes = new List<string>();
        Exception error = null;
        Thread thread = new Thread(delegate() { try { action(); } catch (Exception e) { error = e; } });
        thread.Start();
        // Polls every 200 ms until the action ends. A window absent from the first snapshot is
        // counted once by its id, but it gets Return on every poll while it stays open.
        while (!thread.Join(200))
        {
            foreach (string window in Windows())
            {
                if (before.Contains(window))
                    continue;
                if (!boxes.Contains(window))
                    boxes.Add(window);
                Xdotool("key --window " + window + " Return");
            }
        }
        // An exception on the worker thread is carried here and rethrown, so the calling test
        // fails with it.
        if (error != null)
            throw error;
        return boxes.Count;
    }

    static List<string> Windows()
    {
        // xdotool prints one window id per line; dropping empty entries removes the one after the
        // final newline and gives an empty list when nothing matches.
        return new List<string>(Xdotool("search --onlyvisible --maxdepth 1 --name .*").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    static string Xdotool(string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process xdotool = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps a full pipe from blocking xdotool while
            // this thread waits.
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            return output;
        }
    }
}
