// Stand-in for the game KSP: the editor with its held part and soft lock, parts and their links,
// and ships saved to and loaded from a plain-text .craft file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace KSP.IO
{
    public class PluginConfiguration
    {
        public static PluginConfiguration CreateForType<T>() => new PluginConfiguration();
    }
}

namespace KSP.Testing
{
    public class UnitTest : UnityEngine.Object { }
}

public static class KSPUtil
{
    public static string ApplicationRootPath = AppDomain.CurrentDomain.BaseDirectory;
}

public static class HighLogic
{
    public static GUISkin Skin = new GUISkin();
}

public static class XKCDColors
{
    public static Color DarkYellow = new Color(0.835f, 0.714f, 0.039f);
}

public class AttachNode
{
    public Part attachedPart;
}

public class AttachRules
{
    public bool srfAttach;
}

public class Part : MonoBehaviour
{
    public Part parent;
    public List<Part> children = new List<Part>();
    public AttachRules attachRules = new AttachRules();
    public List<AttachNode> attachNodes = new List<AttachNode>();

    public Part localRoot => parent ? parent.localRoot : this;

    public T[] FindChildParts<T>(bool recursive) where T : Part =>
        children.SelectMany(child => recursive ? child.FindChildParts<Part>(true).Prepend(child) : new[] { child }).OfType<T>().ToArray();
}

public class EditorLogic : MonoBehaviour
{
    public static EditorLogic fetch;
    public static Part startPod;
    public static bool softLock;
    public static Part SelectedPart => fetch.PartSelected;
    public Part PartSelected;
    public GUISkin shipBrowserSkin = new GUISkin();

    public void Lock(params bool[] what) => softLock = true;

    public void Unlock() => softLock = false;

    public static void DeletePart(Part part)
    {
        // Only empties the hand when that part is held; the part and its links stay, unlike KSP,
        // which removes the part from the editor.
        if (fetch.PartSelected == part) fetch.PartSelected = null;
    }
}

public class ShipConstruct
{
    public string shipName;
    public List<Part> Parts = new List<Part>();

    public ShipConstruct(int _) { }

    public void Add(Part part) => Parts.Add(part);
}

public static class ShipConstruction
{
    public static void SaveShip(ShipConstruct ship, string filename)
    {
        var lines = ship.Parts.Select(part => string.Join(", ",
            new object[] { part.name, ship.Parts.IndexOf(part.parent), part.attachRules.srfAttach }
                .Concat(part.attachNodes.Select(node => (object)ship.Parts.IndexOf(node.attachedPart)))));
        string path = KSPUtil.ApplicationRootPath + "saves/default/Ships/VAB/" + filename + ".craft";
        File.WriteAllLines(Path.GetFullPath(path), lines.Prepend("ship = " + ship.shipName));
    }

    public static ShipConstruct LoadShip(string path)
    {
        string[] lines = File.ReadAllLines(path);
        var ship = new ShipConstruct(1) { shipName = lines[0].Substring("ship = ".Length) };
        string[][] rows = lines.Skip(1).Select(line => line.Split(", ")).ToArray();
        foreach (string[] row in rows)
            ship.Add(new Part { name = row[0] });
        for (int i = 0; i < rows.Length; i++)
        {
            Part part = ship.Parts[i];
            part.parent = ship.Parts.ElementAtOrDefault(int.Parse(rows[i][1]));
            part.parent?.children.Add(part);
            part.attachRules.srfAttach = bool.Parse(rows[i][2]);
            foreach (string node in rows[i].Skip(3))
                part.attachNodes.Add(new AttachNode { attachedPart = ship.Parts.ElementAtOrDefault(int.Parse(node)) });
        }
        EditorLogic.startPod = ship.Parts[0];
        return ship;
    }
}
