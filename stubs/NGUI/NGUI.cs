// Stand-in for NGUI's widgets, written for this project: the state the game sets on labels,
// sprites and tweens; nothing is drawn.
using UnityEngine;

/// <summary>
/// A rectangle of the user interface with a tint.
/// </summary>
public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;

    public float alpha
    {
        get => color.a;
        set => color.a = value;
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName;
    public float fillAmount = 1;
}

/// <summary>
/// Playing a tween enables it; the animation itself is not simulated.
/// </summary>
public class UITweener : MonoBehaviour
{
    public void PlayForward()
    {
        enabled = true;
    }

    public void PlayReverse()
    {
        enabled = true;
    }
}

public static class NGUITools
{
    public static Vector2 screenSize => new Vector2(Screen.width, Screen.height);
}
