using System;
using System.Collections.Generic;
using System.Linq;
using KSP;
using KSP.IO;
using UnityEngine;

public class subassemblyLoader : MonoBehaviour
{
    public static GameObject GameObjectInstance;
    private static PluginConfiguration config = PluginConfiguration.CreateForType<subassemblyLoader>();
	/// <summary>
	/// Backslashes are turned into forward slashes so that string comparisons and Substring offsets
	/// against file browser paths, which are normalized the same way in OnGUI, line up.
	/// </summary>
	private static string root = KSPUtil.ApplicationRootPath.Replace("\\", "/");
    private static string subassemblyFolder = "PluginData/subassemblyLoader/subassemblies";
    string subassemblyFilename = "Untitled";
    string subassemblyType = "";
    string subassemblyFolderName = root + subassemblyFolder;
    bool showFilenamePrompt;

    bool isAttachable = true;

    private GUIStyle buttonStyle = new GUIStyle();

    private FileBrowser fileBrowser;

    WWW buttonDisabledWWW = new WWW("file://" + root + "PluginData/subassemblyLoader/icons/buttonDisabled.png");
    WWW buttonInactiveWWW = new WWW("file://" + root + "PluginData/subassemblyLoader/icons/buttonInactive.png");
    WWW buttonHoverWWW = new WWW("file://" + root + "PluginData/subassemblyLoader/icons/buttonHover.png");
    WWW fileIconWWW = new WWW("file://" + root + "PluginData/subassemblyLoader/icons/file.png");
    WWW folderIconWWW = new WWW("file://" + root + "PluginData/subassemblyLoader/icons/folder.png");
    Texture2D button;
    Texture2D buttonDisabled = new Texture2D(0, 0);
    Texture2D buttonInactive = new Texture2D(0, 0);
    Texture2D buttonHover = new Texture2D(0, 0);
    Texture2D fileIcon = new Texture2D(0, 0);
    Texture2D folderIcon = new Texture2D(0, 0);

    public void Awake()
    {
        DontDestroyOnLoad(this);

        buttonDisabledWWW.LoadImageIntoTexture(buttonDisabled);
        buttonInactiveWWW.LoadImageIntoTexture(buttonInactive);
        buttonHoverWWW.LoadImageIntoTexture(buttonHover);
        fileIconWWW.LoadImageIntoTexture(fileIcon);
        folderIconWWW.LoadImageIntoTexture(folderIcon);
    }

    /// <summary>
    /// Builds a ShipConstruct from the held part plus all of its descendants (FindChildParts with
    /// true), then writes it under the base folder. The current category subfolder in
    /// subassemblyType goes between the folder and the name, and is empty for the top folder.
    /// </summary>
    public void saveSubassembly(string filename)
    {
        showFilenamePrompt = false;
        EditorLogic editor = EditorLogic.fetch;
        editor.Unlock();

        ShipConstruct SC = new ShipConstruct(1);
        SC.shipName = filename;

        Part rootPart = editor.PartSelected;
        SC.Add(rootPart);

        Part[] childPartArray = rootPart.FindChildParts<Part>(true);
        foreach (Part p in childPartArray)
        {
            SC.Add(p);
        }

        Debug.Log("../../../../" + subassemblyFolder + "/" + subassemblyType + "/" + filename);

        ShipConstruction.SaveShip(SC, "../../../../" + subassemblyFolder + "/" + subassemblyType + "/" + filename);
    }

    /// <summary>
    /// A null filename unlocks the editor and closes the browser without loading anything, so it
    /// acts as the cancel path.
    /// </summary>
    public void loadSubassembly(string filename)
    {
        EditorLogic editor = EditorLogic.fetch;
        fileBrowser = null;
        editor.Unlock();

        if (filename == null) return;
        // startPod is read before LoadShip and written back after it, so the editor's start pod
        // reference is the same after the load as before.
        Part startPod = EditorLogic.startPod;

        ShipConstruct SC = ShipConstruction.LoadShip(filename);

        EditorLogic.startPod = startPod;

        // Any part already held is deleted first, and the loaded assembly's local root becomes the
        // held part, so the user places the whole group.
        if (editor.PartSelected)
            EditorLogic.DeletePart(editor.PartSelected);

        editor.PartSelected = SC.Parts[0].localRoot;
        checkAttachable(editor.PartSelected);
    }

    /// <summary>
    /// A part counts as attachable if it allows surface attach or has at least one node with no
    /// attached part. For example, with no srfAttach and two nodes that are both occupied, the
    /// result is false and OnGUI shows the warning window.
    /// </summary>
    private bool checkAttachable(Part part)
    {
        isAttachable = part.attachRules.srfAttach;

        if (!isAttachable)
        {
            foreach (AttachNode node in part.attachNodes)
            {
                if (!node.attachedPart) isAttachable = true;
            }
        }
        return isAttachable;
    }

    private void OnGUI()
    {
        EditorLogic editor = EditorLogic.fetch;
        if (!editor) return;
        GUI.skin = HighLogic.Skin;
        
        // The editor stays locked while the browser, the save prompt or the warning is open. The
        // softLock check avoids locking again on every frame.
        if (fileBrowser != null || showFilenamePrompt || !isAttachable)
        {
            if (!EditorLogic.softLock)
            {
                editor.Lock(true, true, true);
            }
        }
        
        if (!isAttachable)
        {
            GUILayout.Window(3, new Rect(Screen.width / 2, 100, 350, 10), badSubassemblyGUI, "Warning: Bad subassembly!");
        }

        // With a part held, a click opens the save prompt, but only if that part is attachable;
        // otherwise checkAttachable leaves isAttachable false and the warning appears. With
        // nothing held, the click opens a browser for loading.
        if (GUI.Button(new Rect(Screen.width - 300, 1, 48, 36), new GUIContent(button, "Subassembly"), buttonStyle))
        {
            if (!EditorLogic.softLock) // Check if other menu is already open
            {
                if (EditorLogic.SelectedPart)
                {
                    if (checkAttachable(EditorLogic.SelectedPart))
                    {
                        showFilenamePrompt = true;
                    }
                }
                else
                {
                    createFileBrowser("Select a subassembly to load", false, loadSubassembly);
                }
            }
        }

        // pick the button texture based on the current state
        if (Event.current.type == EventType.Repaint)
        {
            button = buttonInactive;

            if (EditorLogic.softLock)
            {
                button = buttonDisabled;
            }
            else if (GUI.tooltip == "Subassembly")
            {
                button = buttonHover;
            }
        }

        if (fileBrowser != null)
        {
            GUI.skin = editor.shipBrowserSkin;
            // The shared "List Item" style is restyled before the browser draws and set back
            // afterwards, so other users of the ship browser skin see the usual look.
            GUIStyle listItemStyle = GUI.skin.FindStyle("List Item");

            listItemStyle.normal.textColor = XKCDColors.DarkYellow;
            listItemStyle.contentOffset = new Vector2(1, 0);
            listItemStyle.fontSize = 20;

            var currentDir = fileBrowser.CurrentDirectory.Replace('\\', '/');
            subassemblyType = "";

            if (currentDir != root + subassemblyFolder)
            {
                // The category is the path below the base folder. For example, with
                // ".../subassemblies/Rockets" the Substring skips the base folder plus the slash
                // and gives "Rockets".
                subassemblyType = currentDir.Substring((root + subassemblyFolder).Length + 1);
            }

            fileBrowser.OnGUI();
            // The "/.." button appears only below the base folder and cuts the path at its last
            // slash, so the user can go up one level without leaving the base folder.
            if (currentDir != root + subassemblyFolder)
            {              
                if (GUI.Button(new Rect(Screen.width / 2 + 190, 562, 40, 30), "/.."))
                {
                    fileBrowser.CurrentDirectory = currentDir.Substring(0, currentDir.LastIndexOf('/'));
                }
            }           
            listItemStyle.normal.textColor = new Color(0.739f, 0.739f, 0.739f);
            listItemStyle.contentOffset = new Vector2(1, 42.4f);
            listItemStyle.fontSize = 10;
        }

        if (showFilenamePrompt)
        {
            // While the prompt is open, a browser means the user is choosing a category. Once it
            // leaves the base folder, that folder is kept and the browser closes.
            if (fileBrowser == null)
            {
                GUILayout.Window(1, new Rect(Screen.width / 2, 100, 350, 128), saveGUI, "Save Subassembly");
            }
            else if (fileBrowser.CurrentDirectory != root + subassemblyFolder)
            {
                subassemblyFolderName = fileBrowser.CurrentDirectory;
                fileBrowser = null;
            }
        }
    }

    private void saveGUI(int windowID)
    {
        // The category is derived from the chosen folder each time the window draws; at the base
        // folder it keeps its current value.
        if (subassemblyFolderName != root + subassemblyFolder)
        {
            subassemblyType = subassemblyFolderName.Substring((root + subassemblyFolder).Length + 1);
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Name:", GUILayout.Width(75));
        subassemblyFilename = GUILayout.TextField(subassemblyFilename, 128);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Category:", GUILayout.Width(75));

        if (GUILayout.Button(subassemblyType == "" ? "Miscellaneous" : subassemblyType))
        {
            // The callback ignores the file name it gets and takes the browser's current directory
            // as the category folder.
            createFileBrowser("Select subassembly category", true, filename => {
                subassemblyFolderName = fileBrowser.CurrentDirectory;
                fileBrowser = null;
            });
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();

        if (GUILayout.Button("Save"))
        {
            saveSubassembly(subassemblyFilename);
        }

        if (GUILayout.Button("Cancel"))
        {
            showFilenamePrompt = false;
            EditorLogic.fetch.Unlock();
        }
        
        GUILayout.EndHorizontal();      
    }

    private void badSubassemblyGUI(int windowID)
    {
        GUILayout.BeginVertical();
        
        GUILayout.Label("Root part of selected subassembly has no free nodes and doesn't allow surface attachment, so cannot be attached to anything.");

        if (GUILayout.Button("Cancel"))
        {
            // Cancel removes the held part and resets every dialog flag, so OnGUI stops locking
            // the editor.
            EditorLogic editor = EditorLogic.fetch;
            editor.Unlock();
            EditorLogic.DeletePart(EditorLogic.SelectedPart);
            isAttachable = true;
            showFilenamePrompt = false;
            fileBrowser = null;
        }

        GUILayout.EndVertical();
    }

    private void createFileBrowser(string title, bool isDir, FileBrowser.FinishedCallback callback)
    {
        // The browser always opens at the base folder. In file mode it lists only .craft files; in
        // directory mode it is used to pick a category.
        fileBrowser = new FileBrowser(
            new Rect(Screen.width / 2, 100, 350, 500), title, callback, true
        );
        fileBrowser.BrowserType = isDir ? FileBrowserType.Directory : FileBrowserType.File;
        fileBrowser.CurrentDirectory = root + subassemblyFolder;
        fileBrowser.FileImage = fileIcon;
        fileBrowser.DirectoryImage = folderIcon;
        fileBrowser.disallowDirectoryChange = true;
        if (!isDir)
        {
            fileBrowser.SelectionPattern = "*.craft";
        }
    }
}

public class subassemblyLoaderInit : KSP.Testing.UnitTest
{
    public subassemblyLoaderInit()
    {
        // add our game object and prevent it from being destroyed upon scene change
        GameObject obj = new GameObject("subassemblyLoader", typeof(subassemblyLoader));
        DontDestroyOnLoad(obj);
    }
}
