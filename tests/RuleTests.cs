/*
 * Checks ToolBoxInstaller's pieces in-process. It covers ComponentConfiguration parsing from a
 * temporary file, VS2005ToolBox's tab lookup, purge and clear against a new Dte each time, and the
 * installer's IMessageFilter replies. Each Dte loads toolbox.txt afresh and saves every change at
 * once, so the file carries state from one Dte to the next.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Ixdator.Installation;
using VisualStudioStandIn;
using Xunit;

/// <summary>
/// The rules the jobs rest on: reading components.config, finding, purging and clearing the tab, and
/// the message filter's answers.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary file.
    /// </summary>
    string file = Path.GetTempFileName();

    [Fact]
    public void FromFileReadsTheComponentsDirectlyUnderTheRoot()
    {
        File.WriteAllText(file, "<Components><Component controls=\"A;B;\" assembly=\"Lib\" assemblypath=\"lib\\Lib.dll\" />" +
            "<Group><Component controls=\"C\" assembly=\"Other\" assemblypath=\"Other.dll\" /></Group></Components>");
        ComponentInfo info = (ComponentInfo) Assert.Single(ComponentConfiguration.FromFile(file, "target").Components);
        // Splitting "A;B;" keeps the empty entry after the last ';', and the component nested in
        // Group is not read.
        Assert.Equal(new string[] { "A", "B", "" }, info.Controls);
        Assert.Equal("Lib", info.Assembly);
        // The path is the target folder and assemblypath joined with a backslash.
        Assert.Equal("target\\lib\\Lib.dll", info.AssemblyPath);
    }

    [Fact]
    public void FromFileThrowsOnAMissingAttribute()
    {
        File.WriteAllText(file, "<Components><Component controls=\"A\" assembly=\"Lib\" /></Components>");
        // A Component that lacks assemblypath makes FromFile throw NullReferenceException.
        Assert.Throws<NullReferenceException>(delegate { ComponentConfiguration.FromFile(file, "target"); });
    }

    [Fact]
    public void TheTabIsFoundWhateverItsCaseOrCreated()
    {
        WriteToolbox("QUICK OBJECTS", "\tPointer");
        new VS2005ToolBox(new Dte(), "Quick Objects");
        new VS2005ToolBox(new Dte(), null);
        new VS2005ToolBox(new Dte(), "");
        new VS2005ToolBox(new Dte(), "Other");
        // Null and empty names add no tab, and the existing tab is matched despite its case; only
        // Other is created, holding the Pointer.
        Assert.Equal("QUICK OBJECTS|\tPointer|Other|\tPointer", JobTests.Toolbox());
    }

    [Fact]
    public void PurgingRemovesTheNamedControlsWhateverTheirCase()
    {
        WriteToolbox("Quick Objects", "\tPointer", "\tgauge", "\tDial");
        new VS2005ToolBox(new Dte(), "Quick Objects").purgeControls(new string[] { "Gauge" });
        Assert.Equal("Quick Objects|\tPointer|\tDial", JobTests.Toolbox());
    }

    [Fact]
    public void ClearTabDeletesTheTabWhenOnlyThePointerIsLeft()
    {
        WriteToolbox("Quick Objects", "\tPointer", "Other", "\tPointer", "\tDial");
        // The item count, then the deleted tab; a tab that keeps other items shows the count only.
        Assert.Equal(2, JobTests.Answering(delegate { new VS2005ToolBox(new Dte(), "Quick Objects").clearTab(); }));
        Assert.Equal(1, JobTests.Answering(delegate { new VS2005ToolBox(new Dte(), "Other").clearTab(); }));
        // Quick Objects is gone, and Other keeps both its items.
        Assert.Equal("Other|\tPointer|\tDial", JobTests.Toolbox());
    }

    [Fact]
    public void TheMessageFilterRetriesOnlyCallsRejectedWhileBusy()
    {
        // GetUninitializedObject makes the installer without running any constructor, so only the
        // filter methods are exercised.
        IMessageFilter filter = (IMessageFilter) FormatterServices.GetUninitializedObject(typeof(ToolBoxInstaller));
        // In COM's IMessageFilter, reject type 2 is SERVERCALL_RETRYLATER, answered by retrying
        // after 200 ms; type 1, SERVERCALL_REJECTED, gets -1, which cancels the call.
        Assert.Equal(200, filter.RetryRejectedCall(IntPtr.Zero, 0, 2));
        Assert.Equal(-1, filter.RetryRejectedCall(IntPtr.Zero, 0, 1));
        Assert.Equal(0, filter.HandleInComingCall(0, IntPtr.Zero, 0, IntPtr.Zero));
        // A return of 0 is SERVERCALL_ISHANDLED, and 2 is PENDINGMSG_WAITDEFPROCESS.
        Assert.Equal(2, filter.MessagePending(IntPtr.Zero, 0, 0));
    }

    static void WriteToolbox(params string[] lines)
    {
        // This is the toolbox.txt that the Dte reads beside its DLL in the output folder.
        File.WriteAllLines(JobTests.ToolboxFile, lines);
    }
}
