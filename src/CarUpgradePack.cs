/*
 * Holds an optional set of score and tuning overrides and copies them onto a RoarCar and its
 * VehicleControl. Every numeric field starts at NoDataValue, which means "leave unchanged".
 * ApplyUpgrade writes the four scores onto the car, stores the controller it fetched, and then
 * ApplyTechSpecs writes the tech specs onto that controller. Gear lists replace the controller's
 * lists only when they have entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarUpgradePack : MonoBehaviour {

    /// <summary>
    /// Sentinel for an unset field; any value within Epsilon of it, for example -1000.05, also
    /// counts as unset and is skipped.
    /// </summary>
    public const float NoDataValue = -1000;
    private const float Epsilon = 0.1f;

    public int Price = 1000;

    [Header("Information")]
    public float SpeedScore = NoDataValue;
    public float HandlingScore = NoDataValue;
    public float BrakingScore = NoDataValue;
    public float NitroScore = NoDataValue;

    [Header("Tech Specs")]
    public float HandlingFactor = NoDataValue;
    public float BaseSpeedMs = NoDataValue;
    public float AccelerationRpmPerSecond = NoDataValue;
    public float BaseRpm = NoDataValue;
    public float DeaccelerationBrakeMs = NoDataValue;
    public float DeaccelerationResistanceMs = NoDataValue;
    public float ShiftUpAccelerationWaitDuration = NoDataValue;
    public float MaxRpm = NoDataValue;
    public float ShiftUpRpm = NoDataValue;
    public float ShiftDownRpm = NoDataValue;
    public float DiffRatio = NoDataValue;
    public List<float> GearRatios;
    public List<float> GearPowers;
    public float NitroCapacity = NoDataValue;

    /// <summary>
    /// Set by ApplyUpgrade just before ApplyTechSpecs runs; ApplyTechSpecs relies on it being
    /// non-null.
    /// </summary>
    private VehicleControl mController;

    private void Start()
    {
    }

    /// <summary>
    /// Does nothing if car is null or has no VehicleControl, so the scores are applied only when
    /// the tech specs can be applied as well.
    /// </summary>
    public void ApplyUpgrade(RoarCar car)
    {
        if (null == car)
        {
            return;
        }

        mController = car.GetComponent<VehicleControl>();
        if (null == mController)
        {
            return;
        }

        // Example: SpeedScore 85 gives |-1000 - 85| = 1085 > 0.1, so it is written; the default
        // -1000 gives 0 and the car keeps its value.
        if (Mathf.Abs(NoDataValue - SpeedScore) > Epsilon)
        {
            car.SpeedScore = SpeedScore;
        }

        if (Mathf.Abs(NoDataValue - HandlingScore) > Epsilon)
        {
            car.HandlingScore = HandlingScore;
        }

        if (Mathf.Abs(NoDataValue - BrakingScore) > Epsilon)
        {
            car.BrakingScore = BrakingScore;
        }

        if (Mathf.Abs(NoDataValue - NitroScore) > Epsilon)
        {
            car.NitroScore = NitroScore;
        }

        ApplyTechSpecs();
    }

    private void ApplyTechSpecs()
    {
        if (Mathf.Abs(NoDataValue - HandlingFactor) > Epsilon)
        {
            mController.HandlingFactor = HandlingFactor;
        }

        if (Mathf.Abs(NoDataValue - BaseSpeedMs) > Epsilon)
        {
            mController.BaseSpeedMs = BaseSpeedMs;
        }

        if (Mathf.Abs(NoDataValue - AccelerationRpmPerSecond) > Epsilon)
        {
            mController.AccelerationRpmPerSecond = AccelerationRpmPerSecond;
        }

        if (Mathf.Abs(NoDataValue - BaseRpm) > Epsilon)
        {
            mController.BaseRpm = BaseRpm;
        }

        if (Mathf.Abs(NoDataValue - DeaccelerationBrakeMs) > Epsilon)
        {
            mController.DeaccelerationBrakeMs = DeaccelerationBrakeMs;
        }

        if (Mathf.Abs(NoDataValue - DeaccelerationResistanceMs) > Epsilon)
        {
            mController.DeaccelerationResistanceMs = DeaccelerationResistanceMs;
        }

        if (Mathf.Abs(NoDataValue - ShiftUpAccelerationWaitDuration) > Epsilon)
        {
            mController.ShiftUpAccelerationWaitDuration = ShiftUpAccelerationWaitDuration;
        }

        if (Mathf.Abs(NoDataValue - MaxRpm) > Epsilon)
        {
            mController.MaxRpm = MaxRpm;
        }

        if (Mathf.Abs(NoDataValue - ShiftUpRpm) > Epsilon)
        {
            mController.ShiftUpRpm = ShiftUpRpm;
        }

        if (Mathf.Abs(NoDataValue - ShiftDownRpm) > Epsilon)
        {
            mController.ShiftDownRpm = ShiftDownRpm;
        }

        if (Mathf.Abs(NoDataValue - DiffRatio) > Epsilon)
        {
            mController.DiffRatio = DiffRatio;
        }

        if (Mathf.Abs(NoDataValue - NitroCapacity) > Epsilon)
        {
            mController.NitroCapacity = NitroCapacity;
        }

        // A null or empty list keeps the controller's current gears; otherwise the controller
        // keeps its own list object, which is emptied and refilled value by value.
        if (null != GearRatios && GearRatios.Count > 0)
        {
            if (null == mController.GearRatios)
            {
                mController.GearRatios = new List<float>();
            }

            mController.GearRatios.Clear();
            foreach (float gr in GearRatios)
            {
                mController.GearRatios.Add(gr);
            }
        }

        // Applied the same way as GearRatios but independently, so the counts of the two lists are
        // never checked against each other.
        if (null != GearPowers && GearPowers.Count > 0)
        {
            if (null == mController.GearPowers)
            {
                mController.GearPowers = new List<float>();
            }

            mController.GearPowers.Clear();
            foreach (float gp in GearPowers)
            {
                mController.GearPowers.Add(gp);
            }
        }
    }
}
