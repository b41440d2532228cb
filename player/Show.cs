using UnityEngine;

/// <summary>
/// The `show` command: what the screen holds now. Each active label as `NAME: text`, each active
/// widget with its colour and width (a minimap car with its place), each open panel, and each car's
/// position and speed (the opponent's with its view id and colour).
/// </summary>
public static class Show
{
    public static void Print()
    {
        Engine.Print("scene: " + Application.loadedLevelName);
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
            if (null != label)
            {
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
            else if (go.name.StartsWith("Traffic") && null != GameManager.Instance)
            {
                var moving = GameManager.Instance.RaceState == GameManager.EnRaceState.Running && Time.timeScale > 0f;
                Engine.Print(string.Format("traffic {0} x={1} z={2} kmh={3}", go.name, Number(go.transform.position.x),
                    Number(go.transform.position.z), Number(moving ? GameManager.Instance.TrafficSpeedMs * 3.6f : 0f)));
            }
        }
    }

    private static Color BodyColor(RoarCar car)
    {
        var renderer = car.InGarageCar.activeSelf ? car.InGarageCarBodyRenderer : car.InGameCarBodyRenderer;
        return renderer.materials[0].color;
    }

    private static string Number(float value)
    {
        return value.ToString("0.##");
    }

    private static string Hex(Color color)
    {
        Color32 c = color;
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }
}
