/*
 * Command-line tool that adds or removes the configured controls in a Visual Studio toolbox tab
 * through a DTE automation object. Main loads components.config from the program directory,
 * registers the installer as the thread's COM message filter, starts a Visual Studio 8.0 instance
 * with a throwaway project, runs Install or Uninstall according to the first argument, then
 * revokes the filter. Errors are shown in a message box and appended to a log file.
 */
using EnvDTE;
using EnvDTE80;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Summary description for ToolBoxInstaller.
/// </summary>
class ToolBoxInstaller: Ixdator.Installation.IMessageFilter
{
    private ComponentConfiguration config;
    public DTE Dte;

    /// <summary>
    /// A thread has one active filter; the previous one is returned in oldFilter and not restored
    /// later.
    /// </summary>
    [DllImport("ole32.dll", EntryPoint="CoRegisterMessageFilter")]
    private static extern int CoRegisterMessageFilter(Ixdator.Installation.IMessageFilter newFilter, out Ixdator.Installation.IMessageFilter oldFilter);
    
    public string IxdatorTabName;

    private ToolBoxInstaller(ComponentConfiguration config, string toolboxName)
    {
        this.config = config;
        this.IxdatorTabName = toolboxName;
    }

    /// <summary>
    /// Each control name is purged from the tab before its assembly is added, so a rerun replaces
    /// entries instead of duplicating them. A failure stops the loop and is logged, and the
    /// solution is still closed.
    /// </summary>
    private void AddToToolBox()
    {
        VS2005ToolBox toolBox = null;
        try
        {
            toolBox = new VS2005ToolBox(this.Dte, this.IxdatorTabName);
            for (int index = 0; index < this.config.Components.Count; ++index)
            {
                ComponentInfo component = (ComponentInfo) this.config.Components[index];
                toolBox.purgeControls(component.Controls);
                toolBox.addControl(component.Assembly, component.AssemblyPath);
            }
        }
        catch (Exception e)
        {
            this.Log(nameof (AddToToolBox), e);
        }
        finally
        {
            this.CleanUp(toolBox);
        }
    }

    /// <summary>
    /// toolBox stays null if the VS2005ToolBox constructor threw, leaving nothing to call cleanUp
    /// on.
    /// </summary>
    private void CleanUp(VS2005ToolBox toolBox)
    {
        if (toolBox == null)
            return;
        toolBox.cleanUp();
    }

    public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
    {
        return 0;
    }

    /// <summary>
    /// The solution path is the temp folder plus a fresh temp file name without its extension, so
    /// each run gets a new name.
    /// </summary>
    private static DTE Init()
    {
        DTE instance = (DTE) Microsoft.VisualBasic.Interaction.CreateObject("VisualStudio.DTE.8.0", "");
        string withoutExtension = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
        string solutionName = string.Format("{0}{1}", Path.GetTempPath(), withoutExtension);
        Solution2 solution2 = instance.Solution as Solution2;
        string templatePath = solution2.GetProjectTemplate("WindowsApplication.zip", "CSharp");
        solution2.AddFromTemplate(templatePath, solutionName, "dummyproj", false);
        return instance;
    }

    public void Install()
    {
        try
        {
            // Loops until VStudioRunning is false, or returns without installing when the user
            // picks Cancel.
            while (this.VStudioRunning())
            {
                if (MessageBox.Show("Controls can not be installed to the Microsoft Visual Studio.NET toolbox while it is running.\n\nPlease close all running instances and click Retry.\nIf you do not want to install the control to the toolbox, please click Cancel.", "Toolbox Installation: Visual Studio.NET is running!", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                    return;
            }
            this.AddToToolBox();
        }
        catch (Exception e)
        {
            this.Log("INSTALL", e);
        }
    }

    private void Log(string sender, Exception error)
    {
        // The log is appended to, not overwritten, and slashes in the culture's short date become
        // underscores so the date can form part of the file name.
        MessageBox.Show(error.Message);

        //lets create a log file in the exe dir
        string fileName = Application.StartupPath + "\\ToolBoxInstaller_" + DateTime.Now.Date.ToShortDateString().Replace("/","_") + "_log.txt";
        StreamWriter writer = new StreamWriter(fileName, true);

        try
        {
            writer.WriteLine(sender + ": " + error.Message);
            writer.WriteLine(sender + ": " + error.StackTrace);
        }
        finally
        {
            if (writer != null)
                writer.Dispose();
        }
    }

    /// <summary>
    /// COM message filters only work on a single-threaded apartment thread, so Main must run as
    /// STA.
    /// </summary>
    [STAThread]
    public static void Main(string[] arguments)
    {
        string configFileName = "components.config";
        string toolBoxName = "Quick Objects";
        ComponentConfiguration config = ComponentConfiguration.FromFile(configFileName, Application.StartupPath);
        ToolBoxInstaller toolBoxInstaller = new ToolBoxInstaller(config, toolBoxName);
        Ixdator.Installation.IMessageFilter oldFilter;
        CoRegisterMessageFilter(toolBoxInstaller, out oldFilter);
        try
        {
            try
            {
                toolBoxInstaller.Dte = ToolBoxInstaller.Init();
                string argument = string.Empty;
                if (arguments.Length > 0)
                    argument = arguments[0];
                // Matching is case-insensitive: no argument or an empty one installs, /u or
                // /uninstall removes, and anything else shows usage.
                if (string.IsNullOrEmpty(argument) || argument.ToLower() == "/install" || argument.ToLower() == "/i")
                    toolBoxInstaller.Install();
                else if (argument.ToLower() == "/uninstall" || argument.ToLower() == "/u")
                {
                    toolBoxInstaller.Uninstall(null);
                }
                else
                {
                    ShowUsage();
                    return;
                }
            }
            catch (Exception e)
            {
                toolBoxInstaller.Log("INSTALL", e);
            }
        }
        finally
        {
            // This also runs after the early return from ShowUsage; the forced collection lets
            // pending finalizers, including those of COM wrappers, run before the process exits.
            toolBoxInstaller.Revoke();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
    {
        // Returning 2 lets default processing handle messages that arrive while an outgoing call
        // waits.
        return 2;
    }

    /// <summary>
    /// Purges every configured name, then clearTab deletes the tab only when exactly one item
    /// remains.
    /// </summary>
    private void RemoveFromToolBox()
    {
        VS2005ToolBox toolBox = null;
        try
        {
            toolBox = new VS2005ToolBox(this.Dte, this.IxdatorTabName);
            for (int index = 0; index < this.config.Components.Count; ++index)
                toolBox.purgeControls(((ComponentInfo) this.config.Components[index]).Controls);
            toolBox.clearTab();
        }
        catch (Exception e)
        {
            this.Log("RemoveFromToolBox", e);
        }
        finally
        {
            this.CleanUp(toolBox);
        }
    }

    public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
    {
        // Reject type 2 means the callee is busy, and returning 200 retries after 200
        // milliseconds; -1 cancels the call for every other type.
        if (dwRejectType == 2)
            return 200;
        return -1;
    }

    public void Revoke()
    {
        Ixdator.Installation.IMessageFilter oldFilter;
        CoRegisterMessageFilter(null, out oldFilter);
    }

    public static void ShowUsage()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        MessageBox.Show("ToolBoxInstaller.exe (/install|/uninstall)\n\n" + string.Join("|", commandLineArgs));
    }

    public void Uninstall(IDictionary stateSaver)
    {
        try
        {
            this.RemoveFromToolBox();
        }
        catch (Exception e)
        {
            this.Log("UNINSTALL", e);
        }
    }

    private bool VStudioRunning()
    {
        bool running = false;
        try
        {
            // Another registered Visual Studio 8.0 object that is not this.Dte counts as a running
            // instance; if none is registered, GetActiveObject throws and false is returned.
            if (Marshal.GetActiveObject("VisualStudio.DTE.8.0") != this.Dte)
                running = true;
        }
        catch (Exception)
        {
        }
        return running;
    }
}
