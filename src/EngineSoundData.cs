using System;
using UnityEngine;

/// <summary>
/// Engine sound settings of a car. RoarCar maps the engine rpm between idleRpm and maxRpm onto
/// the pitch and volume ranges below.
/// </summary>
[Serializable]
public class EngineSoundData
{
    public AudioSource audioSource;
    public AudioSource audioSourceComplement;

    public float idleRpm = 1000;
    public float maxRpm = 7000;
    public float idlePitch = 0.6f;
    public float maxPitch = 1.8f;
    public float idleVolume = 0.4f;
    public float maxVolume = 1.0f;

    public float throttleRpmBoost = 500;
    public float throttleVolumeBoost = 0.2f;
    public float gearUpRpmRate = 5;
    public float gearDownRpmRate = 10;
    public float volumeChangeRateUp = 5;
    public float volumeChangeRateDown = 5;
}
