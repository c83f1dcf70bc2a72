using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The designer's scene, built once through the player's own code, and the input a user gives it.
public static class Designer
{
    /// <summary>
    /// The scene is built once for the whole run. Each later call only starts a new project in it,
    /// so tests share one scene, and the assembly runs them one at a time.
    /// </summary>
    static bool loaded;

    // A fresh project in the running designer (the program's own File > New).
    public static void NewProject()
    {
        if (!loaded)
        {
            // Points the player at the checkout's Assets folder before the scene is built.
            Application.dataPath = System.IO.Path.Combine(Root, "src", "Assets");
            Player.LoadScene("Designer");
            loaded = true;
            Frames(3);
        }
        PanelManager.menu.NewProject();
        Frames(2);
    }

    // The checkout's root folder, wherever the tests are built.
    public static string Root => System.IO.Path.GetFullPath(System.IO.Path.Combine(Here(), "..", "..", ".."));
    /// <summary>
    /// The compiler fills in this source file's path. Three ".." steps climb from
    /// ".../tests/Alrotec.Tests/Designer.cs" to the checkout root.
    /// </summary>
    static string Here([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

    public static void Frames(int n = 1)
    {
        for (int i = 0; i < n; i++) Engine.RunFrame();
    }

    public static GameObject Find(string path) => GameObject.Find(path);
    public static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();

    /// <summary>
    /// Held keys go down first and come up last. The key itself is down for exactly one frame, and
    /// one more frame runs after release.
    /// </summary>
    public static void Key(KeyCode key, params KeyCode[] held)
    {
        foreach (KeyCode k in held) Input.SetKey(k, true);
        Input.SetKey(key, true);
        Frames();
        Input.SetKey(key, false);
        foreach (KeyCode k in held) Input.SetKey(k, false);
        Frames();
    }

    /// <summary>
    /// Sets the text and raises onEndEdit directly, without giving the field focus.
    /// </summary>
    public static void Type(string settingsControl, string text)
    {
        var field = Find(settingsControl).GetComponent<TMP_InputField>();
        field.text = text;
        field.onEndEdit.Invoke(text);
    }
}
