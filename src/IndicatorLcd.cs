using UnityEngine;

public class IndicatorLcd : MonoBehaviour
{
    public UILabel Label;

    public Indicator ValueSupplier;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Updates only on odd frames to halve label rebuilds. The value is truncated toward zero.
        if (Time.frameCount % 2 == 1)
        {
            Label.text = ((int)ValueSupplier.Value).ToString();
        }
    }
}
