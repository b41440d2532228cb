/*
 * Prints the current screen state as text lines, one object at a time, in the order of
 * Engine.SceneObjects, skipping destroyed and inactive objects. For each object, the first
 * matching branch among label, widget and known panel prints its GUI line. A second chain then
 * prints its car, opponent or traffic line. PrintSceneScripts adds gauge, mirror camera and
 * follower lines. Number and Hex keep every value in a short, fixed format.
 */
using UnityEngine;

/// <summary>
/// The `show` command: what the screen holds now. Each active label as `NAME: text`, each active
/// widget with its colour and width (a minimap car with its place), each open panel, each car's
/// position and speed (the opponent's with its view id and colour), each traffic car's place and
/// mesh, each gauge, the mirror camera and each follower.
/// </summary>
public static class Show
{
    public static void Print()
    {
        Engine.Print("scene: " + Application.loadedLevelName);
        // Destroyed panels are dropped from the shared list before the Contains checks below. A
        // scene change leaves them behind.
        SceneBuilder.Panels.RemoveAll(panel => !panel);
        foreach (var go in Engine.SceneObjects)
        {
            if (!go || !go.activeInHierarchy)
            {
                continue;
            }

            var label = go.GetComponent<UILabel>();
            var widget = go.GetComponent<UIWidget>();
            var car = go.GetComponent<RoarCar>();
            var entity = go.GetComponent<NetEntity>();
            // The label is checked before the widget because an NGUI UILabel is also a UIWidget;
            // in this order a label prints only as text.
            if (null != label)
            {
                // The colour is added only when it is not white, so plain labels print as NAME:
                // text.
                var color = label.color == Color.white ? string.Empty : " " + Hex(label.color);
                Engine.Print(go.name + ": " + label.text + color);
            }
            else if (null != widget)
            {
                var sprite = widget as UISprite;
                var line = go.name + " " + Hex(widget.color) + " w=" + widget.width;
                if (null != sprite && !string.IsNullOrEmpty(sprite.spriteName))
                {
                    line += " sprite=" + sprite.spriteName;
                }
                // Fill is shown only for a partly filled sprite, such as a bar under 1.
                if (null != sprite && sprite.fillAmount < 1f)
                {
                    line += " fill=" + Number(sprite.fillAmount);
                }
                if (go.name.StartsWith("Minimap") && go.name.EndsWith("Car"))
                {
                    line += " at=" + Number(go.transform.localPosition.x) + "," + Number(go.transform.localPosition.y);
                }
                Engine.Print(line);
            }
            else if (SceneBuilder.Panels.Contains(go))
            {
                Engine.Print(go.name);
            }

            if (null != car)
            {
                Engine.Print(string.Format("car {0} x={1} z={2} kmh={3} gear={4} color={5}", go.name, Number(go.transform.position.x),
                    Number(go.transform.position.z), Number(car.ForwardSpeedKmh), car.Gear, Hex(BodyColor(car))));
            }
            else if (null != entity && !entity.LocalPlayer)
            {
                var remote = go.GetComponent<RemoteCar>();
                Engine.Print(string.Format("opponent {0} view={1} x={2} z={3} color={4}", go.name, go.GetComponent<RtmView>().ViewId,
                    Number(go.transform.position.x), Number(go.transform.position.z), Hex(remote.BodyRenderer.materials[remote.BodyRendererColorMaterialIndex].color)));
            }
            else if (null != go.GetComponent<MeshCombiner>())
            {
                Engine.Print(string.Format("traffic {0} x={1} z={2} vertices={3}", go.name, Number(go.transform.position.x),
                    Number(go.transform.position.z), go.GetComponent<MeshFilter>().sharedMesh?.vertices.Length ?? 0));
            }

            // This runs for every active object, whatever the branches above printed.
            PrintSceneScripts(go);
        }
    }

    /// <summary>
    /// What a gauge, the mirror camera and a follower do: the needle's angle, the flip, the place.
    /// </summary>
    private static void PrintSceneScripts(GameObject go)
    {
        var gauge = go.GetComponent<Indicator>();
        var follower = go.GetComponent<PositionFixer>();
        if (null != gauge)
        {
            Engine.Print(string.Format("gauge {0} value={1} needle={2}", go.name, Number(gauge.Value), Number(gauge.Needle.localEulerAngles.z)));
        }
        else if (null != go.GetComponent<InvertCamera>())
        {
            // The camera counts as flipped when the first entry of its projection matrix is
            // negative, which mirrors the picture left to right.
            Engine.Print("camera " + go.name + " flipped=" + (go.GetComponent<Camera>().projectionMatrix.m00 < 0f ? "yes" : "no"));
        }
        else if (null != follower)
        {
            var angles = go.transform.eulerAngles;
            Engine.Print(string.Format("follower {0} x={1} y={2} z={3} rotation={4},{5},{6}", go.name, Number(go.transform.position.x),
                Number(go.transform.position.y), Number(go.transform.position.z), Number(angles.x), Number(angles.y), Number(angles.z)));
        }
    }

    private static Color BodyColor(RoarCar car)
    {
        // In the garage the garage model's renderer holds the colour; otherwise the in-game
        // model's renderer does.
        var renderer = car.InGarageCar.activeSelf ? car.InGarageCarBodyRenderer : car.InGameCarBodyRenderer;
        return renderer.materials[0].color;
    }

    private static string Number(float value)
    {
        // At most two decimals and no trailing zeros: 3.5 prints as 3.5 and 2 prints as 2.
        return value.ToString("0.##");
    }

    private static string Hex(Color color)
    {
        // The Color32 conversion gives bytes from 0 to 255, so Color.white prints as #FFFFFFFF,
        // alpha last.
        Color32 c = color;
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }
}
