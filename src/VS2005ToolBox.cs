using System;
using EnvDTE;
using System.Windows.Forms;

/// <summary>
/// Summary description for VS2005ToolBox.
/// </summary>
class VS2005ToolBox
{
    DTE dte;
    ToolBoxTab targetTab;
    string IxdatorTabName;
    ToolBox toolBox;
	
    public VS2005ToolBox(DTE dte, string tabName)
    {
        this.dte=dte;

        // An empty or null tab name falls back to "Quick Objects".
        if (tabName!=null && tabName.Length > 0)
            IxdatorTabName = tabName;
        else
            IxdatorTabName = "Quick Objects";

        // The tab is found or created here, so constructing this class can add a new toolbox tab.
        toolBox = (ToolBox) dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;	
        targetTab = getTargetTab();		
    }
    public void addControl(string name, string location)
    {
        //make sure the target tab is current and visible.
        //the target tab needs to be active before adding items
        //to it.
        targetTab.Activate();

        //add the control
        try
        {
            targetTab.ToolBoxItems.Add(name, location, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
        }
        catch(Exception err)
        {
            // Errors are shown but not rethrown, so the caller moves on to the next component.
            MessageBox.Show(err.Message);
        }
    }
    public void cleanUp()
    {
        // Init's solution is closed at the end, so every add has its open project.
        dte.Solution.Close(false);
    }
    public void clearTab()
    {
        MessageBox.Show("Tab Item Count: " + targetTab.ToolBoxItems.Count);

        if (targetTab.ToolBoxItems.Count == 1)
        {
            targetTab.Delete();
            MessageBox.Show("Target Tab Deleted");

        }
    }
    ToolBoxTab findTargetTab()
    {
        foreach (ToolBoxTab tab in  toolBox.ToolBoxTabs)
        {
            // Case-insensitive match. The first tab that matches wins, and null is returned when
            // none does.
            if (tab.Name.ToLower()==IxdatorTabName.ToLower())
            {
                return tab;
            }
        }

        return null;
    }
    ToolBoxTab getTargetTab()
    {
        // Never returns null: if no tab has the name, a new tab is created.
        ToolBoxTab tab = findTargetTab();

        if (tab == null)
        {
            tab = toolBox.ToolBoxTabs.Add(IxdatorTabName);
        }

        return tab;
    }
    public void purgeControl(string controlName)
    {
        //make sure the target tab is current and visible.
        //the target tab needs to be active before adding items
        //to it.
        targetTab.Activate();
        dte.ExecuteCommand("View.PropertiesWindow", "");
        // The tab is activated again after the Properties window command, so it is current before
        // items are selected.
        targetTab.Activate();
        
        //select the first tool box item.  this allows us access 
        //to the item deletion command.
        targetTab.ToolBoxItems.Item(1).Select();

        //find all tool box items matching named control and remove them
        for (int lcv=1; lcv <= targetTab.ToolBoxItems.Count; lcv++)
        {
            // EnvDTE collections are 1-based, so the index runs from 1 to Count inclusive.
            ToolBoxItem item = targetTab.ToolBoxItems.Item(lcv);


            // Case-insensitive match. Every item with this name is selected and then deleted.
            if (item.Name.ToLower()==controlName.ToLower())
            {
                item.Select();
                item.Delete();
                // The next item has moved to this index.
                lcv--;
            }
        }
    }
    public void purgeControls(string[] controlNames)
    {
        // Names are purged in array order. An empty array does nothing.
        for (int lcv = 0; lcv < controlNames.Length; lcv++)
        {
            string controlName = controlNames[lcv];

            purgeControl(controlName);
        }
    }
}
