// Stand-in for Visual Studio 2005 (ProgID VisualStudio.DTE.8.0), for running ToolBoxInstaller where
// Visual Studio can't be had. It is not Visual Studio: it answers the automation calls that the
// installer makes, and keeps its toolbox in toolbox.txt beside this DLL, a line for each tab and a
// line starting with a tab character for each of its items. Members nothing calls throw
// NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;

namespace VisualStudioStandIn
{
    [ProgId("VisualStudio.DTE.8.0")]
    public class Dte : DTE
    {
        ToolboxWindow toolbox = new ToolboxWindow();

        public Windows Windows { get { return (Windows) Proxy.Wrap(toolbox); } }
        public Solution Solution { get { return (Solution) Proxy.Wrap(toolbox.Solution); } }

        public void ExecuteCommand(string CommandName, string CommandArgs)
        {
            // The stand-in shows no windows, so the commands the installer runs have nothing to do.
        }

        public string Name { get { throw new NotImplementedException(); } }
        public string FileName { get { throw new NotImplementedException(); } }
        public string Version { get { throw new NotImplementedException(); } }
        public object CommandBars { get { throw new NotImplementedException(); } }
        public Events Events { get { throw new NotImplementedException(); } }
        public AddIns AddIns { get { throw new NotImplementedException(); } }
        public Window MainWindow { get { throw new NotImplementedException(); } }
        public Window ActiveWindow { get { throw new NotImplementedException(); } }
        public void Quit() { throw new NotImplementedException(); }
        public vsDisplay DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Commands Commands { get { throw new NotImplementedException(); } }
        public object GetObject(string Name) { throw new NotImplementedException(); }
        Properties DTE.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
        public SelectedItems SelectedItems { get { throw new NotImplementedException(); } }
        public string CommandLineArguments { get { throw new NotImplementedException(); } }
        public Window OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        bool DTE.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
        public DTE DTE { get { throw new NotImplementedException(); } }
        public int LocaleID { get { throw new NotImplementedException(); } }
        public WindowConfigurations WindowConfigurations { get { throw new NotImplementedException(); } }
        public Documents Documents { get { throw new NotImplementedException(); } }
        public Document ActiveDocument { get { throw new NotImplementedException(); } }
        public Globals Globals { get { throw new NotImplementedException(); } }
        public StatusBar StatusBar { get { throw new NotImplementedException(); } }
        public string FullName { get { throw new NotImplementedException(); } }
        public bool UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public ObjectExtenders ObjectExtenders { get { throw new NotImplementedException(); } }
        public Find Find { get { throw new NotImplementedException(); } }
        public vsIDEMode Mode { get { throw new NotImplementedException(); } }
        public wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
        public ItemOperations ItemOperations { get { throw new NotImplementedException(); } }
        public UndoContext UndoContext { get { throw new NotImplementedException(); } }
        public Macros Macros { get { throw new NotImplementedException(); } }
        public object ActiveSolutionProjects { get { throw new NotImplementedException(); } }
        public DTE MacrosIDE { get { throw new NotImplementedException(); } }
        public string RegistryRoot { get { throw new NotImplementedException(); } }
        public DTE Application { get { throw new NotImplementedException(); } }
        public ContextAttributes ContextAttributes { get { throw new NotImplementedException(); } }
        public SourceControl SourceControl { get { throw new NotImplementedException(); } }
        public bool SuppressUI { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Debugger Debugger { get { throw new NotImplementedException(); } }
        public string SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
        public string Edition { get { throw new NotImplementedException(); } }
    }

    /// <summary>
    /// The toolbox window and its tabs, answering as Windows, Window, ToolBox and ToolBoxTabs.
    /// </summary>
    public class ToolboxWindow
    {
        string file = Path.Combine(Path.GetDirectoryName(typeof(ToolboxWindow).Assembly.Location), "toolbox.txt");
        public List<Tab> Tabs = new List<Tab>();
        public OpenSolution Solution = new OpenSolution();

        public ToolboxWindow()
        {
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.StartsWith("\t"))
                    Tabs[Tabs.Count - 1].Items.Add(new TabItem(Tabs[Tabs.Count - 1], line.Substring(1)));
                else
                    Tabs.Add(new Tab(this, line));
            }
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (Tab tab in Tabs)
            {
                lines.Add(tab.Name);
                foreach (TabItem item in tab.Items)
                    lines.Add("\t" + item.Name);
            }
            File.WriteAllLines(file, lines.ToArray());
        }

        public object Item(object kind)
        {
            if ((string) kind != Constants.vsWindowKindToolbox)
                throw new ArgumentException("The stand-in has only the toolbox window.");
            return this;
        }

        public object Object { get { return this; } }
        public object ToolBoxTabs { get { return this; } }

        public IEnumerator GetEnumerator()
        {
            return Tabs.ConvertAll<object>(Proxy.Wrap).GetEnumerator();
        }

        public Tab Add(string name)
        {
            // A new tab holds the Pointer, as in Visual Studio.
            Tab tab = new Tab(this, name);
            tab.Items.Add(new TabItem(tab, "Pointer"));
            Tabs.Add(tab);
            Save();
            return tab;
        }
    }

    /// <summary>
    /// A toolbox tab, answering as ToolBoxTab and as its ToolBoxItems.
    /// </summary>
    public class Tab
    {
        public ToolboxWindow Toolbox;
        public List<TabItem> Items = new List<TabItem>();

        public Tab(ToolboxWindow toolbox, string name)
        {
            Toolbox = toolbox;
            Name = name;
        }

        public string Name { get; private set; }
        public object ToolBoxItems { get { return this; } }
        public int Count { get { return Items.Count; } }

        public void Activate()
        {
            // Which tab is active changes nothing in the stand-in.
        }

        public TabItem Item(object index)
        {
            // Toolbox collections are 1-based.
            return Items[(int) index - 1];
        }

        public TabItem Add(string name, object data, vsToolBoxItemFormat format)
        {
            // Adds an item for each public toolbox component in the assembly at the path, named by
            // its class. A path that can't be loaded throws. The installer opens a project before it
            // adds components (see its Init), and the stand-in refuses them while none is open.
            if (!Toolbox.Solution.HasProject)
                throw new InvalidOperationException("No project is open.");
            TabItem added = null;
            foreach (Type type in Assembly.LoadFrom((string) data).GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract && typeof(IComponent).IsAssignableFrom(type))
                {
                    added = new TabItem(this, type.Name);
                    Items.Add(added);
                }
            }
            Toolbox.Save();
            return added;
        }

        public void Delete()
        {
            Toolbox.Tabs.Remove(this);
            Toolbox.Save();
        }
    }

    /// <summary>
    /// A toolbox item, answering as ToolBoxItem.
    /// </summary>
    public class TabItem
    {
        Tab tab;

        public TabItem(Tab tab, string name)
        {
            this.tab = tab;
            Name = name;
        }

        public string Name { get; private set; }

        public void Select()
        {
            // Which item is selected changes nothing in the stand-in.
        }

        public void Delete()
        {
            tab.Items.Remove(this);
            tab.Toolbox.Save();
        }
    }

    /// <summary>
    /// The solution, answering as Solution and Solution2. The stand-in makes no project files.
    /// </summary>
    public class OpenSolution
    {
        public bool HasProject;

        public string GetProjectTemplate(string templateName, string language)
        {
            return Path.Combine(language, templateName);
        }

        public object AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
        {
            HasProject = true;
            return null;
        }

        public void Close(bool saveFirst)
        {
            HasProject = false;
        }
    }

    /// <summary>
    /// Hands each call made through an EnvDTE interface to the public method of the same name on a
    /// plain object of the stand-in, and wraps the stand-in's objects that the call returns.
    /// </summary>
    class Proxy : RealProxy, IRemotingTypeInfo
    {
        object target;

        Proxy(object target) : base(typeof(MarshalByRefObject))
        {
            this.target = target;
        }

        public static object Wrap(object target)
        {
            return new Proxy(target).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage) message;
            MethodInfo method = target.GetType().GetMethod(call.MethodName);
            if (method == null)
                return new ReturnMessage(new NotImplementedException(call.MethodName), call);
            try
            {
                object result = method.Invoke(target, call.Args);
                if (result != null && result.GetType().Assembly == typeof(Proxy).Assembly)
                    result = Wrap(result);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type type, object o)
        {
            // The EnvDTE interfaces are COM imports.
            return type.IsImport;
        }
    }
}
