using UnityEngine;

/// <summary>
/// Sits on every button. NGUI sends it OnPress; it records itself as the Sender, then raises
/// Pressed, so one handler can serve many buttons.
/// </summary>
public class GuiEventForwarder : MonoBehaviour
{
    /// <summary>
    /// The button whose press is being handled, set before Pressed is raised.
    /// </summary>
    public static GuiEventForwarder Sender { get; private set; }

    public event System.Action<bool> Pressed;

    private void OnPress(bool isPressed)
    {
        Sender = this;

        if (null != Pressed)
        {
            Pressed(isPressed);
        }
    }
}
