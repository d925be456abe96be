// The start: does the game's part. It makes one object of each UnitTest subclass in the plug-in's
// assembly, opens the editor, then runs one frame for each line read from standard input.
using System;
using System.Linq;
using UnityEngine;

foreach (Type type in typeof(subassemblyLoader).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(KSP.Testing.UnitTest))))
    Activator.CreateInstance(type);
EditorLogic.fetch = new EditorLogic();

string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("--- " + line);
    string[] words = line.Split(' ', 2);
    string argument = words.ElementAtOrDefault(1);
    switch (words[0])
    {
        case "click": GUI.clicked = argument; break;
        case "hover": GUI.mouseOver = argument; break;
        case "type": GUI.typed = argument; break;
        case "hold": EditorLogic.fetch.PartSelected = ShipConstruction.LoadShip(argument).Parts[0]; break;
        case "drop": EditorLogic.fetch.PartSelected = null; break;
        case "lock": EditorLogic.fetch.Lock(true, true, true); break;
        case "unlock": EditorLogic.fetch.Unlock(); break;
    }
    GameObject.Frame();
}
