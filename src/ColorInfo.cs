using System;
using UnityEngine;

/// <summary>
/// A paint colour offered in the garage. Name is the key Registry stores for a car.
/// </summary>
[Serializable]
public class ColorInfo
{
    public string Name;
    public Color Color;
}
