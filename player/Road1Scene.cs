using UnityEngine;

/// <summary>
/// Lays out the road1 scene: a straight road of four lanes 3 m apart, the start line 700 m before
/// the finish at z 0, the traffic car prefabs, GameManager, the car repository and upgrades, and
/// GuiInGame with its screen objects grouped and hidden as the editor's scene had them.
/// </summary>
public static class Road1Scene
{
    /// <summary>
    /// Where GuiInGame's objects sit, as rows for SceneBuilder.Group.
    /// </summary>
    private static readonly string[][] Groups =
    {
        new[] { "WidgetYesNo", "WidgetYesNo" },
        new[] { "FinishedWidget", "FinishedWidget" },
        new[] { "WatchVideoWidget", "WatchVideoWidget" },
        new[] { "MultiplayerFinishedWidget", "MultiplayerFinished" },
        new[] { "MultiplayerReadyWidget", "MultiplayerReady" },
        new[] { "OptionsWidget", "OptionsWidget" },
        new[] { "DisconnectedWidget", "DisconnectedWidget" },
        new[] { "Combo", "ComboLabel", "ComboStatus" },
        new[] { "PlayButton", "PlayButtonLabel" },
        new[] { "MusicButton", "MusicOffSprite" },
        new[] { "Minimap", "MinimapUserCar", "MinimapOpponentCar" },
        new[] { "OverMenu", "TopMenu", "BottomMenu", "PlayButton", "RestartButton", "GarageButton", "OptionsButton",
            "MusicButton", "LeaderboardsButton", "AchievementsButton" },
        new[] { "UnderMenu", "BrakeButton", "GasButton", "PauseButton", "HornButton", "Nitro", "Shift", "SpeedLabel",
            "GearLabel", "ScoreLabel", "ScorePlusLabel", "Combo", "Minimap", "CountdownLabel", "WaitingForOpponentLabel" }
    };

    private static readonly float[] Lanes = { -4.5f, -1.5f, 1.5f, 4.5f };

    public static void Build()
    {
        GuiInGame gui = SceneBuilder.Create<GuiInGame>("GuiInGame");
        gui.FPS.AddComponent<UILabel>();
        gui.FPS.AddComponent<HudFps>();

        SceneBuilder.Group(gui.transform, Groups);

        SceneBuilder.Hide("WidgetYesNo", "FinishedWidget", "WatchVideoWidget", "MultiplayerFinishedWidget",
            "MultiplayerReadyWidget", "OptionsWidget", "DisconnectedWidget", "OverMenu", "BrokenGlass", "StatusLabel",
            "GuiBlocker", "MultiplayerFinishedUserStatusLabel");

        GameManager manager = SceneBuilder.Create<GameManager>("GameManager");
        manager.Stage1.position = new Vector3(Lanes[2], 0f, -700f);
        manager.FinishLine.transform.position = Vector3.zero;
        manager.LanePositions.AddRange(Lanes);
        manager.TrafficCarPrefabs.Add(TrafficCar("Sedan", new Vector3(1.8f, 1.4f, 4.2f)));
        manager.TrafficCarPrefabs.Add(TrafficCar("Van", new Vector3(2f, 2.2f, 5f)));
        manager.TrafficCarPrefabs.Add(TrafficCar("Truck", new Vector3(2.2f, 3f, 8f)));

        Cars.BuildRepository();
        Cars.BuildUpgrades();
    }

    /// <summary>
    /// A traffic car built of a body and a cabin, which its MeshCombiner merges into one mesh.
    /// </summary>
    private static GameObject TrafficCar(string name, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<MeshCombiner>();
        Part("Body", go.transform, size);
        Part("Cabin", go.transform, Vector3.Scale(size, new Vector3(1f, 0.5f, 0.5f)));
        Engine.MarkPrefab(go);
        return go;
    }

    /// <summary>
    /// A blank box mesh of that size: its eight corners.
    /// </summary>
    private static void Part(string name, Transform parent, Vector3 size)
    {
        var corners = new Vector3[8];
        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] = Vector3.Scale(size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2) - 0.5f));
        }

        SceneBuilder.Placeholder(name, typeof(MeshFilter), parent).GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = corners };
    }
}
