/*
 * Drives one player car: each frame it turns queued driver commands into throttle, brake, nitro
 * and steering on the sibling VehicleControl, and tracks distance and time spent above 50 and 100
 * km/h. A fixed step shapes engine pitch and volume from RPM and throttle. Looping coroutines move
 * the driver's gear hand between wheel and lever, delaying manual shifts until the hand has
 * reached the lever. GameManager's state events and RaceState decide when input is applied. Garage
 * mode swaps the visible model and skips all per-frame driving, stats and audio work.
 */
using UnityEngine;
using System;
using System.Collections;

public class RoarCar : MonoBehaviour {

    [Header("Information")]
    public int Price = 15000;
    public float SpeedScore = 0.45f;
    public float HandlingScore = 0.55f;
    public float BrakingScore = 0.45f;
    public float NitroScore = 0.2f;
    public float SpeedScorePotential = 0.5f;
    public float HandlingScorePotential = 0.65f;
    public float BrakingScorePotential = 0.6f;
    public float NitroScorePotential = 0.5f;
    
	public Transform SteeringWheel;
    public Indicator IndicatorEngineRPM;
    public Indicator IndicatorSpeed;
    public GameObject InterriorCamera;
    public GameObject FrontShowCam;
    public GameObject Hands;
    public GameObject Interrior;

    public Transform GearHandTarget;
    public Transform GearHandAtSteeringWheelParent;
    public Transform GearHandAtSteeringLeverParent;

    public GameObject LicensePlate;
    public UILabel LicensePlateLabel;
    public UILabel LicensePlateGarageLabel;
    
    public Camera MirrorCam;
    
    public AudioSource HornSound;
    public EngineSoundData EngineSound;
    public bool IsHorn { get; private set; }

    public GameObject InGameCar;
    public Renderer InGameCarBodyRenderer;
    public int InGameCarBodyRendererColorMaterialIndex;

    public GameObject InGarageCar;
    public Renderer InGarageCarBodyRenderer;
    public int InGarageCarBodyRendererColorMaterialIndex;

    public Collider Collider;

    public Action<RoarCar, int> CrossedTimeCheck;
    public Action<Collision> CollisionEntered;
    public Action<Collision> CollisionStayed;
    public Action<Collider> TriggerEntered;
    
    const float VibrationAmount = 0.01f;

    /// <summary>
    /// Sibling component that does the physics; nearly every getter below reads through it, so it
    /// must exist on the same GameObject.
    /// </summary>
    private VehicleControl mVehicleControl;

    private float mSteer;
    private bool mCommandThrottle;
    private bool mCommandLeft;
    private bool mCommandRight;
    private bool mCommandBrake;
    private bool mCommandStop;
    private bool mCommandNitro;
    private float mManualBrake;

    public bool IsCommandLeft { get; private set; }
    public bool IsCommandRight { get; private set; }
    public bool IsCommandBack { get; private set; }
    public float BrakeInput { get { return mVehicleControl.BrakeInput; } }
    public bool IsCommandStop { get; private set; }
    public bool IsCommandNitro { get; private set; }
    public float ThrottleInput { get { return mVehicleControl.ThrottleInput; } }
    public float NitroInput { get { return mVehicleControl.NitroInput; } }

    public float Steer
    {
        get
        {
            return mSteer;
        }
        set
        {
            mSteer = value;
        }
    }

    GameManager.EnRaceState mPreviousGameState;

    Rigidbody mRigidbody;
    Vector3 mLastPosition;

    Renderer[] mRenderers;
    Material mInGameCarBodyColorMaterial;
    Material mInGarageCarBodyColorMaterial;

    /// <summary>
    /// Never read or written in the code here.
    /// </summary>
    bool mReached100kmh;
    bool mReached200kmh;

    /// <summary>
    /// Only read by SteeringWheelAngle; nothing here feeds it values.
    /// </summary>
    Smoother mVisualWheelSmoother = new Smoother(8);

    /// <summary>
    /// Read-only visual angle in degrees: the smoothed value times -45, narrowed above 80 km/h and
    /// then clamped to ±45. Example: smoothed value 1 at 160 km/h gives -45 * (80 / 160) = -22.5.
    /// </summary>
    public float SteeringWheelAngle
    {
        get
        {
            var a = mVisualWheelSmoother.GetSmoothValue() * -45;

            if (ForwardSpeedKmh > 80)
            {
                a *= 80 / ForwardSpeedKmh;
            }

            a = Mathf.Clamp(a, -45, 45);

            return a;
        }
    }

    /// <summary>
    /// Every 0.05 s picks a new random target within ±VibrationAmount; it runs for the life of the
    /// component.
    /// </summary>
    private IEnumerator SteeringWheelVibrationCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.05f);
            mSteeringWheelVibrationTarget = UnityEngine.Random.Range(-VibrationAmount, VibrationAmount);
        }
    }

    /// <summary>
    /// Caches components and per-car body materials before Start. Reading Renderer.materials gives
    /// this renderer its own material copies, so a later SetBodyColor recolours only this car. An
    /// index at or past the array length leaves that material null, and SetBodyColor then skips it.
    /// </summary>
    private void Awake()
    {
        mRigidbody = GetComponent<Rigidbody>();
        mVehicleControl = GetComponent<VehicleControl>();

        // Only renderers active at this moment are found; SetVisible toggles just these.
        mRenderers = GetComponentsInChildren<Renderer>();

        if (null != InGameCarBodyRenderer && InGameCarBodyRendererColorMaterialIndex < InGameCarBodyRenderer.materials.Length)
        {
            mInGameCarBodyColorMaterial = InGameCarBodyRenderer.materials[InGameCarBodyRendererColorMaterialIndex];
        }

        if (null != InGarageCarBodyRenderer && InGarageCarBodyRendererColorMaterialIndex < InGarageCarBodyRenderer.materials.Length)
        {
            mInGarageCarBodyColorMaterial = InGarageCarBodyRenderer.materials[InGarageCarBodyRendererColorMaterialIndex];
        }
    }

    /// <summary>
    /// In automatic mode, plays the hand-to-lever animation when RPM is within 800 of MaxRpm and a
    /// higher gear exists, or when the gear has changed since the previous frame and is above 1.
    /// The nested coroutine is awaited, so no new animation starts while one is running.
    /// </summary>
    private IEnumerator ChangeGearHandCoroutineForAutomatic()
    {
        int gear = Gear;

        while (true)
        {
            if (mVehicleControl.AutomaticTransmission)
            {
                if (EngineRPM > mVehicleControl.MaxRpm-800)
                {
                    if (Gear < mVehicleControl.GearRatios.Count)
                    {
                        yield return StartCoroutine(HandChangeGearCoroutine());
                    }
                }
                else if (gear != Gear && Gear > 1)
                {
                    yield return StartCoroutine(HandChangeGearCoroutine());
                }

                // Remembering the gear after each check is what lets the next frame detect a shift
                // made by the transmission itself.
                gear = Gear;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Owns manual shifting: ShiftUp and ShiftDown only set request flags, and this loop performs
    /// the actual shift. If the hand left the lever more than 1 s ago, it first animates the hand
    /// to the lever and stamps the time; on the next frame the request is still set and less than 1
    /// s has passed, so the shift goes through. After 1 s with no requests the hand returns to the
    /// wheel.
    /// </summary>
    private IEnumerator ChangeGearHandCoroutineForManual()
    {
        Coroutine gotoSteerRoutine = null;
        // Starts at -5 so the first request always animates the hand to the lever first.
        float goneLeverOrChangeShiftTime = -5;
        
        while (true)
        {
            if (!mVehicleControl.AutomaticTransmission)
            {
                if (mShiftUpRequest || mShiftDownRequest)
                {
                    // A pending return-to-wheel animation would fight the lever animation, so it
                    // is stopped first.
                    if (null != gotoSteerRoutine)
                    {
                        StopCoroutine(gotoSteerRoutine);
                        gotoSteerRoutine = null;
                    }

                    if ((Time.time - goneLeverOrChangeShiftTime) < 1.0f)
                    {
                        if (mShiftUpRequest)
                        {
                            mVehicleControl.RequestShiftUp();
                            mShiftUpRequest = false;
                            goneLeverOrChangeShiftTime = Time.time;
                        }
                        else if (mShiftDownRequest)
                        {
                            mVehicleControl.RequestShiftDown();
                            mShiftDownRequest = false;
                            goneLeverOrChangeShiftTime = Time.time;
                        }
                    }
                    else
                    {
                        yield return StartCoroutine(HandGoToLeverCoroutine(5.0f));

                        goneLeverOrChangeShiftTime = Time.time;
                    }
                }
                else if (Time.time - goneLeverOrChangeShiftTime > 1.0f && null == gotoSteerRoutine)
                {
                    gotoSteerRoutine = StartCoroutine(HandGoToSteerCoroutine(5.0f));
                }
            }
            else
            {
                // Reset while automatic so that switching to manual starts with the hand away from
                // the lever.
                goneLeverOrChangeShiftTime = -5;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves the hand to the lever, waits for Gear to change (for at most 2.5 s so a refused shift
    /// cannot stall it), then moves the hand back to the wheel.
    /// </summary>
    private IEnumerator HandChangeGearCoroutine()
    {
        int gear = Gear;

        // goto lever
        yield return StartCoroutine(HandGoToLeverCoroutine(2.0f));

        // wait until gear changes
        var time = Time.time;
        while (gear == Gear)
        {
            yield return null;

            if ((Time.time - time) > 2.5f)
            {
                break;
            }
        }

        // goto steer rotation
        yield return StartCoroutine(HandGoToSteerCoroutine(2.0f));
    }

    /// <summary>
    /// Reparents the hand target to the lever anchor and eases it to that anchor's origin over 1 /
    /// animationSpeed seconds, so 2.0 takes about 0.5 s. Setting Transform.parent keeps the world
    /// pose, so the ease starts from where the hand currently is.
    /// </summary>
    private IEnumerator HandGoToLeverCoroutine(float animationSpeed)
    {
        var t = 0.0f;
        
        GearHandTarget.parent = GearHandAtSteeringLeverParent.transform;

        var pos = GearHandTarget.localPosition;
        var rot = GearHandTarget.localRotation;

        while (t < 1.0f)
        {
            GearHandTarget.localPosition = Vector3.Lerp(pos, Vector3.zero, t);
            GearHandTarget.localRotation = Quaternion.Slerp(rot, Quaternion.identity, t);

            t += Time.deltaTime * animationSpeed;
            yield return null;
        }
    }

    /// <summary>
    /// Same easing as the lever version but toward the wheel anchor, then snaps exactly to zero so
    /// no small leftover offset remains when t passes 1.
    /// </summary>
    private IEnumerator HandGoToSteerCoroutine(float animationSpeed)
    {
        var t = 0.0f;

        GearHandTarget.parent = GearHandAtSteeringWheelParent.transform;

        var pos = GearHandTarget.localPosition;
        var rot = GearHandTarget.localRotation;

        while (t < 1.0f)
        {
            GearHandTarget.localPosition = Vector3.Lerp(pos, Vector3.zero, t);
            GearHandTarget.localRotation = Quaternion.Slerp(rot, Quaternion.identity, t);

            t += Time.deltaTime * animationSpeed;
            yield return null;
        }

        GearHandTarget.localPosition = Vector3.zero;
        GearHandTarget.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Runs after Awake, so the VehicleControl reference is already cached when PrepareStart
    /// forwards to it.
    /// </summary>
    private void Start()
    {
        // Rest rotation of the wheel; SteerVisual applies its angle on top of this, so it must be
        // captured before any steering is drawn.
        mSteerRot = SteeringWheel.localRotation;

        if (null != GameManager.Instance)
        {
            GameManager.Instance.GameStateChanged += OnGameStateChanged;
            GameManager.Instance.PreFinish += OnPreFinish;

            mPreviousGameState = GameManager.Instance.RaceState;
        }

        PrepareStart();

        StartCoroutine(SteeringWheelVibrationCoroutine());

        StartCoroutine(ChangeGearHandCoroutineForAutomatic());
        StartCoroutine(ChangeGearHandCoroutineForManual());

        SetMirrorCamActive(Registry.MirrorsActive);
    }

    /// <summary>
    /// Unsubscribes from the GameManager instance so its events stop calling into a destroyed car.
    /// </summary>
    private void OnDestroy()
    {
        if (null != GameManager.Instance)
        {
            GameManager.Instance.GameStateChanged -= OnGameStateChanged;
            GameManager.Instance.PreFinish -= OnPreFinish;
        }
    }

    /// <summary>
    /// Finishing the race disables the VehicleControl component and the engine audio source; any
    /// other state turns both back on.
    /// </summary>
    private void OnGameStateChanged()
    {
        mVehicleControl.enabled = GameManager.Instance.RaceState != GameManager.EnRaceState.Finished;
        EngineSound.audioSource.enabled = GameManager.Instance.RaceState != GameManager.EnRaceState.Finished;

        mPreviousGameState = GameManager.Instance.RaceState;
    }

    /// <summary>
    /// Closes any speed interval still open at the finish so the last stretch above 50 or 100 km/h
    /// is added to the totals.
    /// </summary>
    private void OnPreFinish()
    {
        if (ForwardSpeedKmh >= 50 && mSecondsAbove50KmhStartTime > 0)
        {
            SecondsAbove50Kmh += Time.time - mSecondsAbove50KmhStartTime;
        }

        if (ForwardSpeedKmh >= 100 && mSecondsAbove100KmhStartTime > 0)
        {
            SecondsAbove100Kmh += Time.time - mSecondsAbove100KmhStartTime;
        }
    }

    /// <summary>
    /// Garage mode skips all per-frame driving logic, stats and indicators.
    /// </summary>
    private void Update()
    {
        if (mVehicleControl.GarageMode)
        {
            return;
        }

        UpdateStats();

        UpdateControl();

        UpdateIndicator();

        UpdateSpeedTimings();
    }

    float t = 0f;

    private float mSecondsAbove50KmhStartTime = -1;
    private float mSecondsAbove100KmhStartTime = -1;

    /// <summary>
    /// Requires GameManager.Instance. Finished gives the frozen race duration, Ready gives 0, and
    /// any other state gives the time elapsed since the race start.
    /// </summary>
    public float TotalTime
    {
        get
        {
            if (GameManager.Instance.RaceState == GameManager.EnRaceState.Finished)
            {
                return GameManager.Instance.FinishTime - GameManager.Instance.StartTime;
            }
            else if (GameManager.Instance.RaceState == GameManager.EnRaceState.Ready)
            {
                return 0.0f;
            }
            else
            {
                return Time.time - GameManager.Instance.StartTime;
            }
        }
    }

    public float DistanceM { get; private set; }
    public float ForwardSpeedMs { get { return mVehicleControl.SpeedMs; } }
    /// <summary>
    /// m/s to km/h: 25 m/s * 3.6 = 90 km/h.
    /// </summary>
    public float ForwardSpeedKmh { get { return ForwardSpeedMs * 3.6f; } }
    public float SecondsAbove50Kmh { get; private set; }
    public float SecondsAbove100Kmh { get; private set; }
    public int Gear { get { return mVehicleControl.Gear; } }
    public int EngineRPM { get { return (int)mVehicleControl.EngineSmoothRPM; } }
    public float NitroValue { get { return mVehicleControl.NitroValue; } }
    /// <summary>
    /// Counts as full within 0.1 of capacity, so float drift does not keep it from reading full.
    /// </summary>
    public bool IsNitroFull { get { return Mathf.Abs(mVehicleControl.NitroCapacity - NitroValue) < 0.1f; } }

    private float m_engineThrottleRpm;
    private int m_lastGear;
    private float m_engineRpmDamp;

    private float mSteeringWheelVibration = 0.0f;
    private float mSteeringWheelVibrationTarget = 0.0f;
    private float mSteeringWheelVibrationTargetVelocity = 0.0f;

    private float mSteerAngleChangeTimer = 0;
    private float mSteerWheelOffset = 0;
    private float mSteerTimer = 0;

    private float mSteerOldAngle = 0;
    private float mSteerNewAngle = 0;
    private Quaternion mSteerRot;
    private float mSteerWheelAngle;

    private bool mShiftUpRequest;
    private bool mShiftDownRequest;

    /// <summary>
    /// Drives the engine sound. Inside FixedUpdate, Time.deltaTime returns the fixed step, so the
    /// smoothing rates below are per physics step.
    /// </summary>
    private void FixedUpdate()
    {
        if (mVehicleControl.GarageMode)
        {
            return;
        }

        if (EngineSound.audioSource != null)
        {
            // A gear change picks how fast the throttle RPM boost follows: the up-rate after an
            // upshift, the down-rate after a downshift.
            if (Gear != m_lastGear)
            {
                m_engineRpmDamp = Gear > m_lastGear ? EngineSound.gearUpRpmRate : EngineSound.gearDownRpmRate;
                m_lastGear = Gear;
            }

            m_engineThrottleRpm = Mathf.Lerp(m_engineThrottleRpm, mVehicleControl.ThrottleInput * EngineSound.throttleRpmBoost, m_engineRpmDamp * Time.deltaTime);

            // Maps RPM plus boost onto 0..1 between idle and max RPM, clamped. Example: idle 1000,
            // max 7000, RPM 3500 plus boost 500 gives (4000 - 1000) / 6000 = 0.5.
            float engineRatio = Mathf.InverseLerp(EngineSound.idleRpm, EngineSound.maxRpm, EngineRPM + m_engineThrottleRpm);
            ProcessContinuousAudioPitch(EngineSound.audioSource, engineRatio, EngineSound.idlePitch, EngineSound.maxPitch);

            float volume = Mathf.Lerp(EngineSound.idleVolume, EngineSound.maxVolume, engineRatio) + Mathf.Abs(mVehicleControl.ThrottleInput) * EngineSound.throttleVolumeBoost;
            ProcessVolume(EngineSound.audioSource, volume, EngineSound.volumeChangeRateUp, EngineSound.volumeChangeRateDown);

            if (null != EngineSound.audioSourceComplement)
            {
                // The complement source crossfades against the main engine volume, so the two
                // volumes always sum to 1.
                EngineSound.audioSourceComplement.volume = 1 - volume;
            }
        }
    }

    /// <summary>
    /// Sets pitch from the ratio and restarts the source as a loop if it has stopped, so the engine
    /// sound is never left silent.
    /// </summary>
    private void ProcessContinuousAudioPitch(AudioSource audio, float ratio, float minPitch, float maxPitch)
    {
        if (audio == null)
            return;

        audio.pitch = Mathf.Lerp(minPitch, maxPitch, ratio);
        if (!audio.isPlaying)
        {
            audio.Play();
        }

        audio.loop = true;
    }

    /// <summary>
    /// Moves the volume a fraction of the way to its target each call, using a separate rate for
    /// rising and for falling volume; when deltaTime * rate reaches 1, Lerp clamps and the target
    /// is reached at once.
    /// </summary>
    private void ProcessVolume(AudioSource audio, float volume, float changeRateUp, float changeRateDown)
    {
        float rate = (volume > audio.volume) ? changeRateUp : changeRateDown;

        audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * rate);
    }
    
    /// <summary>
    /// Adds the straight-line distance moved since the previous frame. PrepareStart resets
    /// mLastPosition, so a move made before the start is not counted.
    /// </summary>
    private void UpdateStats()
    {
        DistanceM += Vector3.Distance(transform.position, mLastPosition);
        mLastPosition = transform.position;

        if (null == GameManager.Instance)
        {
            return;
        }

        if (GameManager.GameMode == GameManager.EnGameMode.Garage)
        {
            return;
        }
    }

    /// <summary>
    /// Rebuilds the VehicleControl inputs from scratch each frame. Throttle and brake are zeroed
    /// first, so input holds only while the command is sent again every frame.
    /// </summary>
    private void UpdateControl()
    {
        if (null == GameManager.Instance)
        {
            return;
        }

        mVehicleControl.BrakeInput = 0;
        mVehicleControl.ThrottleInput = 0;

        var state = GameManager.Instance.RaceState;

        // Finishing the race sets the stop command, which the next check turns into full braking.
        if (state == GameManager.EnRaceState.Finished)
        {
            TakeInputStop();
        }

        // Full brake while stopped, waiting at Ready or held by StopCar. Returning here skips
        // HandleSteer, so command flags set this frame are not cleared on this path.
        if (mCommandStop || state == GameManager.EnRaceState.Ready || StopCar)
        {
            mVehicleControl.ThrottleInput = 0;
            mVehicleControl.BrakeInput = 1.0f;

            return;
        }

        if (state != GameManager.EnRaceState.Running)
        {
            return;
        }

        // Order sets precedence: the brake command beats throttle, and an analog brake above 0.1
        // then overrides both with its own strength.
        if (mCommandBrake)
        {
            mVehicleControl.ThrottleInput = 0;
            mVehicleControl.BrakeInput = 1.0f;
        }
        else if (mCommandThrottle)
        {
            mVehicleControl.ThrottleInput = 1.0f;
        }

        if (mManualBrake > 0.1f)
        {
            mVehicleControl.ThrottleInput = 0;
            mVehicleControl.BrakeInput = mManualBrake;
        }

        if (mCommandNitro)
        {
            mVehicleControl.NitroInput = 1.0f;
        }
        else
        {
            mVehicleControl.NitroInput = 0;
        }

        HandleSteer();
    }

    public void StepUpNitro()
    {
        mVehicleControl.StepUpNitro();
    }

    /// <summary>
    /// Mirrors live RPM and km/h onto the dashboard indicators when they are assigned.
    /// </summary>
    private void UpdateIndicator()
    {
        if (null != IndicatorEngineRPM)
        {
            IndicatorEngineRPM.Value = EngineRPM;
        }

        if (null != IndicatorSpeed)
        {
            IndicatorSpeed.Value = ForwardSpeedKmh;
        }
    }

    /// <summary>
    /// Measures time above 50 and 100 km/h as open intervals. A start time of -1 means no interval
    /// is open; crossing the threshold stamps Time.time, and dropping below it adds the elapsed
    /// span and resets the stamp. Example: above 50 km/h from 10 s to 14.5 s adds 4.5 s. The timers
    /// only run while the race is Running.
    /// </summary>
    private void UpdateSpeedTimings()
    {
        if (null == GameManager.Instance)
        {
            return;
        }

        if (GameManager.Instance.RaceState != GameManager.EnRaceState.Running)
        {
            return;
        }

        if (ForwardSpeedKmh >= 50)
        {
            if (mSecondsAbove50KmhStartTime < 0)
            {
                mSecondsAbove50KmhStartTime = Time.time;
            }
        }
        else
        {
            if (mSecondsAbove50KmhStartTime > 0)
            {
                SecondsAbove50Kmh += Time.time - mSecondsAbove50KmhStartTime;
                mSecondsAbove50KmhStartTime = -1;
            }
        }

        if (ForwardSpeedKmh >= 100)
        {
            if (mSecondsAbove100KmhStartTime < 0)
            {
                mSecondsAbove100KmhStartTime = Time.time;
            }
        }
        else
        {
            if (mSecondsAbove100KmhStartTime > 0)
            {
                SecondsAbove100Kmh += Time.time - mSecondsAbove100KmhStartTime;
                mSecondsAbove100KmhStartTime = -1;
            }
        }
    }

    /// <summary>
    /// Draws the steering wheel: target angle is mSteer * 50 degrees plus a small random offset
    /// (±0.4, re-rolled every 0.2–1.0 s). mSteerOldAngle is set to the new angle just before the
    /// comparison, so the timer resets on every call. Each frame therefore moves the wheel a
    /// deltaTime * 7 share of the remaining gap, about 12% at 60 fps.
    /// </summary>
    public void SteerVisual()
    {
        if (mSteerAngleChangeTimer < 0)
        {
            mSteerWheelOffset = UnityEngine.Random.Range(-0.4f, 0.4f);
            mSteerAngleChangeTimer += UnityEngine.Random.Range(0.2f, 1.0f);
        }

        var s = 5.0f;

        s *= mSteer;

        mSteerTimer += Time.deltaTime * 7;
        mSteerNewAngle = Mathf.Lerp(mSteerOldAngle, (s * 10) + mSteerWheelOffset, mSteerTimer);
        mSteerWheelAngle = mSteerNewAngle;

        // Rotation is about local Z relative to the cached rest rotation, negated so positive
        // steer turns the wheel the other way.
        SteeringWheel.localRotation = mSteerRot * Quaternion.Euler(new Vector3(0, 0, -mSteerWheelAngle));

        mSteerOldAngle = mSteerWheelAngle;

        if (mSteerOldAngle == mSteerNewAngle)
        {
            mSteerTimer = 0;
        }

        mSteerAngleChangeTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Publishes this frame's commands as read-only properties, passes the steer value on, then
    /// clears the one-shot commands. Steer itself is not cleared and persists until set again.
    /// </summary>
    private void HandleSteer()
    {
        IsCommandLeft = mCommandLeft;
        IsCommandRight = mCommandRight;
        IsCommandBack = mCommandBrake;
        IsCommandStop = mCommandStop;
        IsCommandNitro = mCommandNitro;
        mVehicleControl.SteerInput = mSteer;

        mCommandThrottle = false;
        mCommandLeft = false;
        mCommandRight = false;
        mCommandBrake = false;
        mCommandStop = false;
        mCommandNitro = false;

        SteerVisual();
    }

    /// <summary>
    /// Each TakeInput call lasts a single UpdateControl pass, so input code must call it every
    /// frame the control is held.
    /// </summary>
    public void TakeInputThrottle()
    {
        mCommandThrottle = true;
    }

    public void TakeInputLeft()
    {
        mCommandLeft = true;
    }

    public void TakeInputRight()
    {
        mCommandRight = true;
    }

    public void TakeInputBrake()
    {
        mCommandBrake = true;
    }

    public void TakeInputStop()
    {
        mCommandStop = true;
    }

    public void TakeInputNitro()
    {
        mCommandNitro = true;
    }

    /// <summary>
    /// Unlike the one-shot commands, this value stays in effect until Brake is called again; values
    /// of 0.1 or below are ignored.
    /// </summary>
    public void Brake(float value)
    {
        mManualBrake = value;
    }

    /// <summary>
    /// Upshift requests are dropped in top gear; the request is carried out only by the
    /// manual-transmission coroutine.
    /// </summary>
    public void ShiftUp()
    {
        if (mVehicleControl.Gear >= mVehicleControl.GearRatios.Count)
        {
            return;
        }

        mShiftUpRequest = true;
    }

    /// <summary>
    /// Downshift requests are dropped in first gear.
    /// </summary>
    public void ShiftDown()
    {
        if (mVehicleControl.Gear <= 1)
        {
            return;
        }

        mShiftDownRequest = true;
    }

    /// <summary>
    /// Physics callbacks only forward to the optional external handlers.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (null != TriggerEntered)
        {
            TriggerEntered(other);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (null != CollisionEntered)
        {
            CollisionEntered(collision);
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (null != CollisionStayed)
        {
            CollisionStayed(collision);
        }
    }

    /// <summary>
    /// Shows the garage model and enables garage mode, which stops Update and FixedUpdate logic.
    /// Making the body kinematic stops physics from moving it.
    /// </summary>
    public void EnterShowroomMode()
    {
        InGameCar.SetActive(false);
        InGarageCar.SetActive(true);
        mVehicleControl.GarageMode = true;
        mRigidbody.isKinematic = true;
    }

    public void EnableNiceInterrior()
    {
		Hands.SetActive(true);
		Interrior.SetActive(true);
        SteeringWheel.gameObject.SetActive(true);

        if (null != InterriorCamera)
        {
            InterriorCamera.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the camera's near clip even when deactivating it.
    /// </summary>
    public void SetShowCamActive(bool active)
    {
        if (null != FrontShowCam)
        {
            var frontCam = FrontShowCam.GetComponent<Camera>();
            if (null != frontCam)
            {
                frontCam.nearClipPlane = 0.1f;
            }

            FrontShowCam.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Resets distance and speed-time stats; -1 marks both speed intervals as closed. Also resets
    /// the vehicle.
    /// </summary>
    public void PrepareStart()
    {
        mLastPosition = transform.position;

        DistanceM = 0;
        SecondsAbove50Kmh = 0.0f;
        SecondsAbove100Kmh = 0.0f;
        mSecondsAbove50KmhStartTime = -1;
        mSecondsAbove100KmhStartTime = -1;

        mVehicleControl.PrepareStart();
    }

    /// <summary>
    /// Active builds a fixed culling mask from six layer bits; inactive sets the mask to 0, so the
    /// mirror camera renders nothing.
    /// </summary>
    public void SetMirrorCamActive(bool active)
    {
        if (null != MirrorCam)
        {
            var layer = 0;
            if(active) {
                layer |= 1 << 0;
                layer |= 1 << 9;
                layer |= 1 << 8;
                layer |= 1 << 15;
                layer |= 1 << 12;
                layer |= 1 << 10;
            }
            MirrorCam.cullingMask = layer;
        }
    }

    /// <summary>
    /// IsHorn reads true for 0.4 s after each press; without a HornSound the call does nothing.
    /// </summary>
    public void Horn()
    {
        if (null != HornSound)
        {
            HornSound.Play();
            IsHorn = true;
            StartCoroutine(HornFalseCoroutine());
        }
    }

    private IEnumerator HornFalseCoroutine()
    {
        yield return new WaitForSeconds(0.4f);

        IsHorn = false;
    }

    /// <summary>
    /// Makes the plate object visible before setting its text.
    /// </summary>
    public void SetLicensePlate(string text)
    {
        if (null != LicensePlate)
        {
            LicensePlate.SetActive(true);
        }

        if (null != LicensePlateLabel)
        {
            LicensePlateLabel.text = text;
        }
    }

    public void SetLicensePlateGarage(string text)
    {
        if (null != LicensePlateGarageLabel)
        {
            LicensePlateGarageLabel.text = text;
        }
    }

    /// <summary>
    /// Recolours both model variants through the per-car materials cached in Awake.
    /// </summary>
    public void SetBodyColor(Color color)
    {
        if (null != mInGameCarBodyColorMaterial)
        {
            mInGameCarBodyColorMaterial.color = color;
        }

        if (null != mInGarageCarBodyColorMaterial)
        {
            mInGarageCarBodyColorMaterial.color = color;
        }
    }

    public bool StopCar { get; set; }

    public void ForceSpeedToReal()
    {
        if (null != mVehicleControl)
        {
            mVehicleControl.ForceSpeedToReal();
        }
    }

    public void ForceSpeedTo(float speedKmh)
    {
        if (null != mVehicleControl)
        {
            // The current x and z position is passed with the target speed.
            mVehicleControl.ForceSpeedTo(transform.position.x, transform.position.z, speedKmh);
        }
    }

    /// <summary>
    /// Disables the collider, forces the car toward x, z at 30 km/h and waits until VehicleControl
    /// reports it has finished, then flashes the renderers every 0.1 s for 2 s (about 20 toggles)
    /// before restoring visibility and collisions.
    /// </summary>
    private IEnumerator CrashRespawnCoroutine(float x, float z)
    {
        Blinking = true;

        if (null != mVehicleControl)
        {
            Collider.enabled = false;
            mVehicleControl.ForceSpeedTo(x, z, 30);

            while (mVehicleControl.ForcingToLowSpeed)
            {
                yield return null;
            }

            var visible = false;
            var t = Time.time;

            while ((Time.time - t) < 2)
            {
                SetVisible(visible);
                visible = !visible;

                yield return new WaitForSeconds(0.1f);
            }

            SetVisible(true);
            Collider.enabled = true;
        }

        Blinking = false;
    }

    /// <summary>
    /// Blinking guards against overlapping respawns; a call made while one is running is ignored.
    /// </summary>
    public void CrashRespawn(float x, float z)
    {
        if (!Blinking)
        {
            StartCoroutine(CrashRespawnCoroutine(x, z));
        }
    }

    public bool Blinking { get; private set; }

    /// <summary>
    /// Toggles only the renderers cached in Awake.
    /// </summary>
    public void SetVisible(bool visible)
    {
        foreach (var renderer in mRenderers)
        {
            renderer.enabled = visible;
        }
    }
}
