// Stand-in for the outside file browser the plug-in was built with: a window with a button for each
// folder of the current directory and, in a file browser, for each file that matches the pattern.
using System.IO;
using System.Linq;
using UnityEngine;

public enum FileBrowserType { File, Directory }

public class FileBrowser
{
    public delegate void FinishedCallback(string path);

    public FileBrowserType BrowserType;
    public string CurrentDirectory, SelectionPattern;
    public Texture2D FileImage, DirectoryImage;
    public bool disallowDirectoryChange;
    readonly Rect screenRect;
    readonly string title;
    readonly FinishedCallback callback;

    public FileBrowser(Rect screenRect, string title, FinishedCallback callback, bool _)
    {
        this.screenRect = screenRect;
        this.title = title;
        this.callback = callback;
    }

    public void OnGUI() => GUILayout.Window(0, screenRect, Draw, title);

    void Draw(int windowID)
    {
        string directory = CurrentDirectory;
        foreach (string folder in Directory.GetDirectories(directory).Order())
            if (GUILayout.Button(new GUIContent(DirectoryImage, Path.GetFileName(folder))))
                CurrentDirectory = folder;
        if (BrowserType == FileBrowserType.File)
        {
            foreach (string file in Directory.GetFiles(directory, SelectionPattern).Order())
                if (GUILayout.Button(new GUIContent(FileImage, Path.GetFileName(file))))
                    callback(file);
        }
        else if (GUILayout.Button("Select"))
            callback(directory);
        if (GUILayout.Button("Cancel"))
            callback(null);
    }
}
