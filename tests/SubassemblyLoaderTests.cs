/*
 * Tests that drive the subassembly loader through the Unity and KSP stubs. Each test runs frames
 * with a scripted click or typed text and checks the printed controls, the held part, the editor
 * lock and the files written. Crafts are written to a temp file to put a ship in the hand, or into
 * the loader's folder to be listed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SubassemblyLoaderTests
{
    static readonly string folder = KSPUtil.ApplicationRootPath + "PluginData/subassemblyLoader/subassemblies/";
    /// <summary>
    /// Rows are name, parent index, surface attach, then node links, and -1 gives null through
    /// ElementAtOrDefault: pod is the root with a node to tank and one empty node, tank hangs from
    /// pod, and engine hangs from tank.
    /// </summary>
    const string Lander = "ship = Lander\npod, -1, False, 1, -1\ntank, 0, True, 0, 2\nengine, 1, False, 1\n";
    /// <summary>
    /// The only node of hub is taken by strut and hub has no surface attachment, unlike the Lander
    /// pod with its empty node.
    /// </summary>
    const string Stuck = "ship = Stuck\nhub, -1, False, 1\nstrut, 0, False, 0\n";

    public SubassemblyLoaderTests()
    {
        // xUnit makes a new instance for each test, but these fields are static, so they are reset
        // before the loader is made, or an earlier test's behaviours, hover and lock would carry
        // over.
        GameObject.behaviours.Clear();
        GUI.mouseOver = null;
        EditorLogic.softLock = false;
        EditorLogic.fetch = new EditorLogic();
        new subassemblyLoaderInit();
    }

    static string Frame(string click = null, string typed = null)
    {
        var output = new StringWriter();
        // Standard output is replaced on each call, so only this frame's printed lines come back;
        // the frame itself clears clicked and typed afterwards.
        Console.SetOut(output);
        GUI.clicked = click;
        GUI.typed = typed;
        GameObject.Frame();
        return output.ToString();
    }

    static string Write(string path, string craft)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, craft);
        return path;
    }

    static void Hold(string craft) =>
        EditorLogic.fetch.PartSelected = ShipConstruction.LoadShip(Write(Path.GetTempFileName(), craft)).Parts[0];

    static string CancelTheWarning()
    {
        string shown = Frame();
        Assert.Contains("== Warning: Bad subassembly! ==", shown);
        Assert.True(EditorLogic.softLock);
        Frame("Cancel");
        Assert.Null(EditorLogic.SelectedPart);
        Assert.False(EditorLogic.softLock);
        return shown;
    }

    [Fact]
    public void StartDrawsTheButtonOnlyInTheEditor()
    {
        EditorLogic.fetch = null;
        Assert.Equal("", Frame());
        EditorLogic.fetch = new EditorLogic();
        Frame();
        Assert.Equal("[buttonInactive.png|Subassembly]\n", Frame());
    }

    [Fact]
    public void AnotherMenusLockDisablesTheButtonAndHoverLightsIt()
    {
        EditorLogic.fetch.Lock(true, true, true);
        Frame("Subassembly");
        Assert.Equal("[buttonDisabled.png|Subassembly]\n", Frame());
        EditorLogic.fetch.Unlock();
        GUI.mouseOver = "Subassembly";
        Frame();
        Assert.Equal("[buttonHover.png|Subassembly]\n", Frame());
    }

    [Fact]
    public void SaveWritesTheHeldPartAndItsChildren()
    {
        Hold(Lander);
        Frame("Subassembly");
        // Typed text is only read by a TextField while a frame runs, so the name gets a frame of
        // its own before Save is clicked.
        Frame(typed: "Rover");
        Assert.True(EditorLogic.softLock);
        Frame("Save");
        Assert.False(EditorLogic.softLock);
        Assert.Equal(Lander.Replace("Lander", "Rover"), File.ReadAllText(folder + "Rover.craft"));
    }

    [Fact]
    public void SaveWritesIntoTheFolderOpenedInTheCategoryBrowser()
    {
        Directory.CreateDirectory(folder + "Engines");
        Hold(Lander);
        Frame("Subassembly");
        Frame("Miscellaneous");
        Assert.Contains("[Miscellaneous]", Frame("Select"));
        Frame("Miscellaneous");
        Frame("Engines");
        Assert.Contains("[Engines]", Frame("Save"));
        Assert.True(File.Exists(folder + "Engines/Untitled.craft"));
    }

    [Fact]
    public void HeldPartThatCannotAttachGetsTheWarning()
    {
        Hold(Stuck);
        Frame("Subassembly");
        Assert.DoesNotContain("Save Subassembly", CancelTheWarning());
    }

    [Fact]
    public void SurfaceAttachmentAloneMakesTheRootAttachable()
    {
        Hold(Stuck.Replace("hub, -1, False", "hub, -1, True"));
        Assert.Contains("== Save Subassembly ==", Frame("Subassembly"));
    }

    [Fact]
    public void LoadPutsThePickedSubassemblyInTheHand()
    {
        Write(folder + "Probes/Probe.craft", Lander);
        // The text file checks that files not matching the browser's pattern are left out of the
        // list.
        Write(folder + "Probes/notes.txt", "");
        // LoadShip overwrites startPod with the loaded ship's first part, so a known pod is set
        // here for the later check that it is put back.
        Part pod = EditorLogic.startPod = new Part();
        Frame("Subassembly");
        Frame("Probes");
        string listed = Frame();
        Assert.Contains("[file.png|Probe.craft]", listed);
        Assert.DoesNotContain("notes.txt", listed);
        Assert.True(EditorLogic.softLock);
        Frame("Probe.craft");
        Assert.Equal("pod", EditorLogic.SelectedPart.name);
        // Recursive FindChildParts puts each child ahead of its own children: the pod's child
        // tank, then the tank's child engine.
        Assert.Equal(new[] { "tank", "engine" }, EditorLogic.SelectedPart.FindChildParts<Part>(true).Select(part => part.name));
        Assert.Same(pod, EditorLogic.startPod);
        Assert.False(EditorLogic.softLock);
    }

    [Fact]
    public void BrowserGoesBackUpAndCancelLeavesTheHandEmpty()
    {
        Directory.CreateDirectory(folder + "Probes");
        Frame("Subassembly");
        Frame("Probes");
        Assert.Contains("[/..]", Frame("/.."));
        // Cancel is the last button the browser draws, so this frame's output still lists the top
        // folder it went back to.
        string top = Frame("Cancel");
        Assert.Contains("[folder.png|Probes]", top);
        Assert.DoesNotContain("[/..]", top);
        Assert.Null(EditorLogic.SelectedPart);
        Assert.False(EditorLogic.softLock);
    }

    [Fact]
    public void LoadedPartThatCannotAttachGetsTheWarning()
    {
        Write(folder + "Probes/Stuck.craft", Stuck);
        Frame("Subassembly");
        Frame("Probes");
        Frame("Stuck.craft");
        Assert.Equal("hub", EditorLogic.SelectedPart.name);
        CancelTheWarning();
    }
}
