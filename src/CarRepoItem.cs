using System;
using UnityEngine;

/// <summary>
/// One car of the repository: Car is the prefab the player drives, CarNet the prefab that shows
/// an opponent driving the same car.
/// </summary>
[Serializable]
public class CarRepoItem
{
    public string CarName;
    public GameObject Car;
    public GameObject CarNet;
}
