// The start: does Unity's part for Alrotec. It builds the scene (Designer.scene: the objects the code finds, with
// their inspector fields; or OpencapTest.scene with --scene OpencapTest), then runs frames until the program quits.
// The command line passes through: PanelManager reads -projectmrq="<path>" and -marqueeruntime itself.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Player
{
    public static void LoadScene(string name)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PanelManager).TypeHandle); // the scene's scripts are in this assembly
        Engine.LoadScene(Path.Combine(AppContext.BaseDirectory, name + ".scene"));
    }

    public static int Main(string[] args)
    {
        int i = Array.IndexOf(args, "--scene");
        LoadScene(i >= 0 && i + 1 < args.Length ? args[i + 1] : "Designer");
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!Engine.quitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.RunFrame((float)(now - last));
            last = now;
            Thread.Sleep(Math.Max(0, 33 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
        }
        return 0;
    }
}
