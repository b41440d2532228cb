using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Arcade motion of the player's car: the engine's rpm follows the forward speed through the gear
/// and differential ratios, and the car runs along +z, steering sideways within the road. No
/// forces: the transform is moved directly. RoarCar sets the inputs every frame; CarUpgradePack
/// overwrites the tuning fields.
/// </summary>
public class VehicleControl : MonoBehaviour
{
    /// <summary>
    /// Half the road's width: the car's x stays within plus or minus this.
    /// </summary>
    private const float RoadHalfWidth = 6f;
    private const float NitroStep = 10f;
    private const float NitroDrainPerSecond = 25f;
    private const float NitroPowerFactor = 1.6f;
    private const float ForcedSpeedChangeMs = 40f;

    public float HandlingFactor = 1f;
    /// <summary>
    /// Speed in m/s at 1000 rpm with an overall ratio (gear times differential) of 1.
    /// </summary>
    public float BaseSpeedMs = 35f;
    public float AccelerationRpmPerSecond = 2500f;
    public float BaseRpm = 1000f;
    public float DeaccelerationBrakeMs = 15f;
    public float DeaccelerationResistanceMs = 2f;
    public float ShiftUpAccelerationWaitDuration = 0.3f;
    public float MaxRpm = 7000f;
    public float ShiftUpRpm = 6500f;
    public float ShiftDownRpm = 3000f;
    public float DiffRatio = 3.4f;
    public List<float> GearRatios = new List<float> { 3.2f, 2.1f, 1.5f, 1.15f, 0.9f };
    public List<float> GearPowers = new List<float> { 1f, 0.6f, 0.4f, 0.28f, 0.2f };
    public float NitroCapacity = 100f;
    public GameObject Body;

    public float ThrottleInput;
    public float BrakeInput;
    public float NitroInput;
    public float SteerInput;
    public bool GarageMode;

    private float mRpm;
    private float mShiftWait;
    private float mForcedSpeedMs;

    public float SpeedMs { get; private set; }
    public int Gear { get; private set; }
    public float EngineSmoothRPM { get; private set; }
    public float NitroValue { get; private set; }
    public bool ForcingToLowSpeed { get; private set; }

    /// <summary>
    /// Read from Registry each time, so a change in the race's options applies at once.
    /// </summary>
    public bool AutomaticTransmission
    {
        get
        {
            return Registry.AutomaticTransmisson;
        }
    }

    /// <summary>
    /// Metres per second that one rpm gives in the current gear.
    /// </summary>
    private float MsPerRpm
    {
        get
        {
            return BaseSpeedMs / (1000f * GearRatios[Gear - 1] * DiffRatio);
        }
    }

    /// <summary>
    /// First gear, idle rpm, standing, nitro full, no forcing.
    /// </summary>
    public void PrepareStart()
    {
        Gear = 1;
        mRpm = BaseRpm;
        EngineSmoothRPM = BaseRpm;
        SpeedMs = 0f;
        NitroValue = NitroCapacity;
        ForcingToLowSpeed = false;
        mShiftWait = 0f;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        if (GarageMode || dt <= 0f || 0 == Gear)
        {
            return;
        }

        if (ForcingToLowSpeed)
        {
            SpeedMs = Mathf.MoveTowards(SpeedMs, mForcedSpeedMs, ForcedSpeedChangeMs * dt);
            ForcingToLowSpeed = SpeedMs != mForcedSpeedMs;
        }
        else
        {
            Drive(dt);
        }

        mRpm = Mathf.Clamp(SpeedMs / MsPerRpm, BaseRpm, MaxRpm);
        if (AutomaticTransmission)
        {
            if (mRpm >= ShiftUpRpm && Gear < GearRatios.Count)
            {
                RequestShiftUp();
            }
            else if (mRpm < ShiftDownRpm && Gear > 1)
            {
                RequestShiftDown();
            }
        }

        EngineSmoothRPM = Mathf.Lerp(EngineSmoothRPM, mRpm, 10f * dt);

        // Sideways speed grows with the forward speed up to 30 m/s; full lock at 40 m/s moves
        // 7.5 m/s with HandlingFactor 1.
        float side = SteerInput * HandlingFactor * 0.25f * Mathf.Min(SpeedMs, 30f) * dt;
        Vector3 pos = transform.position;
        transform.position = new Vector3(Mathf.Clamp(pos.x + side, -RoadHalfWidth, RoadHalfWidth), pos.y, pos.z + SpeedMs * dt);
    }

    /// <summary>
    /// Brake first, then throttle (none while waiting after a shift up), else the resistance. The
    /// gear's top speed is the one at MaxRpm; above it (after a shift down) the car slows as
    /// under the brake.
    /// </summary>
    private void Drive(float dt)
    {
        mShiftWait -= dt;
        bool nitro = NitroInput > 0f && NitroValue > 0f;
        if (nitro)
        {
            NitroValue = Mathf.Max(0f, NitroValue - NitroDrainPerSecond * dt);
        }

        float topSpeed = MaxRpm * MsPerRpm;
        if (BrakeInput > 0f)
        {
            SpeedMs -= DeaccelerationBrakeMs * BrakeInput * dt;
        }
        else if (ThrottleInput > 0f)
        {
            if (mShiftWait <= 0f && SpeedMs < topSpeed)
            {
                float power = AccelerationRpmPerSecond * GearPowers[Gear - 1] * ThrottleInput * (nitro ? NitroPowerFactor : 1f);
                SpeedMs = Mathf.Min(topSpeed, SpeedMs + power * MsPerRpm * dt);
            }
        }
        else
        {
            SpeedMs -= DeaccelerationResistanceMs * dt;
        }

        if (SpeedMs > topSpeed)
        {
            SpeedMs = Mathf.Max(topSpeed, SpeedMs - DeaccelerationBrakeMs * dt);
        }

        SpeedMs = Mathf.Max(0f, SpeedMs);
    }

    public void RequestShiftUp()
    {
        if (Gear < GearRatios.Count)
        {
            Gear++;
            mShiftWait = ShiftUpAccelerationWaitDuration;
        }
    }

    public void RequestShiftDown()
    {
        if (Gear > 1)
        {
            Gear--;
        }
    }

    public void StepUpNitro()
    {
        NitroValue = Mathf.Min(NitroCapacity, NitroValue + NitroStep);
    }

    /// <summary>
    /// Puts the car at x, z and brings it to speedKmh; ForcingToLowSpeed stays true until then.
    /// </summary>
    public void ForceSpeedTo(float x, float z, float speedKmh)
    {
        transform.position = new Vector3(x, transform.position.y, z);
        mForcedSpeedMs = speedKmh / 3.6f;
        ForcingToLowSpeed = true;
    }

    public void ForceSpeedToReal()
    {
        ForcingToLowSpeed = false;
    }
}
