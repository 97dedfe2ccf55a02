/*
 * Reads an XML file of /Components/Component elements into ComponentInfo entries, one per element
 * in document order, and roots each assembly path at a given directory.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Summary description for ComponentConfigurationcs.
/// </summary>
class ComponentConfiguration
{
    public ArrayList Components = new ArrayList();


    public static ComponentConfiguration FromFile(string fileName, string targetDir)
    {
        ComponentConfiguration config = new ComponentConfiguration();
        XmlDocument document = new XmlDocument(); 
        document.XmlResolver = null;
        document.Load(fileName); 
        XmlNodeList componentNodes = document.SelectNodes("/Components/Component");
        for (int lcv=0; lcv < componentNodes.Count; lcv++) 
        {
            XmlNode node = componentNodes[lcv];

            ComponentInfo info = new ComponentInfo();
            // "A;B" splits into "A" and "B", while a trailing semicolon leaves an empty name; a
            // missing attribute makes Attributes[...] null and throws.
            info.Controls = node.Attributes["controls"].Value.Split(";".ToCharArray()); 
            info.Assembly = node.Attributes["assembly"].Value;
            // With targetDir "C:\App" and "bin\Ctl.dll" this gives "C:\App\bin\Ctl.dll".
            info.AssemblyPath = targetDir + "\\" + node.Attributes["assemblypath"].Value; 

            config.Components.Add(info);
        }

        return config;
    }
}
