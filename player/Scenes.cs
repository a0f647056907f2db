// The host's part (example): the scenes, built in code as the engine's player would load them,
// and the prefabs, registered with the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene(0, "Intro", Intro);
        Engine.RegisterScene(1, "Menu", Menu);
        Engine.RegisterScene(2, "Depot", MapScene.Depot);
        Engine.RegisterScene(3, "Canyon", MapScene.Canyon);
        Engine.RegisterPrefab("PhotonPrefabs/PhotonPlayer", Prefabs.PhotonPlayer);
        Engine.RegisterPrefab("PhotonPrefabs/PlayerAvatar", Prefabs.PlayerAvatar);
        Engine.RegisterPrefab("PhotonPrefabs/ExplosiveBarrel", MapExtras.ExplosiveBarrel);
        Engine.RegisterPrefab("PhotonPrefabs/StickyGoGo", MapExtras.StickyGoGo);
    }

    /// <summary>Scene 0: the intro's countdown lives on the canvas that PersistentCanvas keeps across loads.</summary>
    static void Intro()
    {
        var canvas = Build.UI("PersistentCanvas");
        canvas.Add<Canvas>();
        canvas.Add<PersistentCanvas>();
        var intro = Build.UI("Intro", canvas.transform);
        var sequence = intro.Add<IntroSequence>();
        var skip = Build.Button("Skip", intro.transform, "Skip (5)", sequence, "Skip");
        skip.onClick.AddPersistentListener(intro, "SetActive", false);
        sequence.Set("skipTimerText", skip.GetComponentInChildren<TMPro.TMP_Text>());
    }

    /// <summary>Scene 1's lobby, room and chat parts, beside the menu's (MenuScene.cs calls it).</summary>
    static partial void BuildLobby(Transform canvas, Transform mainPage, List<Menu> menus);
}
