// The host's part (example): scene 1, the menu.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Scene 1: the menu.</summary>
    static void Menu()
    {
        var canvas = Build.UI("PersistentCanvas");
        canvas.Add<Canvas>();
        canvas.Add<PersistentCanvas>();
    }
}
