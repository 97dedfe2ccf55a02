using System.Windows.Forms;

/// <summary>
/// Summary description for ComponentInfo.
/// </summary>
class ComponentInfo
{
    /// <summary>
    /// Assembly is used as the toolbox item name. AssemblyPath is the full path.
    /// </summary>
    public string Assembly;
    public string AssemblyPath;
    public string[] Controls;

    public ComponentInfo()
    {
    }
}
