/*
 * Keeps one car in step across the network. On the owning client, a coroutine samples position,
 * body rotation, steering and the brake, horn and nitro flags every 0.05 seconds, and sends a
 * PlayerState through the car's RtmView when it has changed enough. On every other client,
 * incoming PlayerState messages set a target pose that Update eases toward. The States, SteerAngle
 * and RaceTime properties read live input locally and the last received values remotely, so other
 * scripts can use them without checking ownership.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class RtmPlayerSync : MonoBehaviour
{
    /// <summary>
    /// Bit flags packed into PlayerState.States; values combine with bitwise OR.
    /// </summary>
    [FlagsAttribute]
    public enum EnStates : int
    {
        None = 0,
        LightsLowBeam = 1 << 0,
        StopLights = 1 << 1,
        LightsHighBeam = 1 << 2,
        Horn = 1 << 3,
        Nitro = 1 << 4,
    };

    /// <summary>
    /// Setting this forces the next sampling tick to send even when the state has not changed
    /// beyond the thresholds; it is cleared after each send.
    /// </summary>
    public bool StateDirty = false;

    private Vector3 latestCorrectPos;
    private Vector3 onUpdatePos;
    private Quaternion latestCorrectRot;
    private Quaternion onUpdateRot;
    /// <summary>
    /// Progress of the rotation blend from onUpdateRot to latestCorrectRot; reset to 0 on each
    /// received state.
    /// </summary>
    private float fraction;

    private NetEntity mEntity;
    private RtmMessages.PlayerState mLastState;
    private RtmView mView;
    private Transform mSyncTransform;

    private EnStates mReceivedStates;
    private float mReceivedSteerAngle;
    private float mReceivedTime;

    private RoarCar mCar;
    private VehicleControl mVehicleControl;

    private bool mFirstUpdate = true;
    /// <summary>
    /// Velocity carried between SmoothDamp calls; it must persist across frames for the damping to
    /// stay smooth.
    /// </summary>
    private Vector3 mCurrentPosVel;

    void Start()
    {
        mSyncTransform = transform;

        mCar = GetComponent<RoarCar>();
        mVehicleControl = GetComponent<VehicleControl>();
    }

    /// <summary>
    /// Runs from the first Update rather than from Start. It needs mSyncTransform, which Start
    /// sets, and Unity calls Start before the first Update.
    /// </summary>
    void DoInitialization()
    {
        mEntity = GetComponentInChildren<NetEntity>();
        mView = GetComponent<RtmView>();

        // Targets start at the current pose so a remote car stays put until its first state
        // arrives.
        latestCorrectPos = mSyncTransform.localPosition;
        onUpdatePos = mSyncTransform.localPosition;

        latestCorrectRot = mSyncTransform.localRotation;
        onUpdateRot = mSyncTransform.localRotation;

        if (mEntity.LocalPlayer)
        {
            StartCoroutine(StateSenderCoroutine());
        }

        mView.MessageIncomeEvent += View_MessageIncomeEvent;
    }

    IEnumerator StateSenderCoroutine()
    {
        while (true)
        {
            // Limits sending to at most 20 times a second.
            yield return new WaitForSeconds(0.05f);

            RtmMessages.PlayerState state = SerializeState();
            if (false == IsStatesEqual(mLastState, state) || StateDirty == true)
            {
                mView.Serialize(state);
                mLastState = state;
                StateDirty = false;
            }
        }
    }

    /// <summary>
    /// Thresholds are checked against the last sent state, not the previous tick, so slow drift
    /// still goes out. For example, moving 0.04 per tick on x differs by 0.04, 0.08, then 0.12, and
    /// the third tick sends. Time is not compared, so race time alone never triggers a send.
    /// </summary>
    private bool IsStatesEqual(RtmMessages.PlayerState state1, RtmMessages.PlayerState state2)
    {
        return
            Mathf.Abs(state1.PositionX - state2.PositionX) < 0.1f &&
            Mathf.Abs(state1.PositionY - state2.PositionY) < 0.1f &&
            Mathf.Abs(state1.PositionZ - state2.PositionZ) < 0.1f &&
            Mathf.Abs(state1.RotationX - state2.RotationX) < 0.1f &&
            Mathf.Abs(state1.RotationY - state2.RotationY) < 0.1f &&
            Mathf.Abs(state1.RotationZ - state2.RotationZ) < 0.1f &&
            Mathf.Abs(state1.SteerAngle - state2.SteerAngle) < 0.1f &&
            state1.States == state2.States;
    }

    private void View_MessageIncomeEvent(bool isReliable, string senderId, RtmMessages.Message message)
    {
        switch (message.MessageId)
        { 
            case RtmMessages.PlayerState.MESSAGEID:
                // Only PlayerState is handled; any other message reaching this view is ignored.
                RtmMessages.PlayerState state = (RtmMessages.PlayerState)message;
                DeserializeState(state);
                break;
        }
    }

    void OnDestroy()
    {
        mView.MessageIncomeEvent -= View_MessageIncomeEvent;
    }

    private RtmMessages.PlayerState SerializeState()
    {
        Vector3 pos = mSyncTransform.localPosition;
        Vector3 rot = mSyncTransform.localEulerAngles;

        // With a VehicleControl present, the rotation comes from its Body; otherwise it comes from
        // this transform.
        if (null != mVehicleControl)
        {
            rot = mVehicleControl.Body.transform.localEulerAngles;
        }

        return new RtmMessages.PlayerState()
        {
            Time = GameManager.Instance.RaceTime,
            PositionX = pos.x,
            PositionY = pos.y,
            PositionZ = pos.z,
            RotationX = rot.x,
            RotationY = rot.y,
            RotationZ = rot.z,
            SteerAngle = SteerAngle,
            States = (int)States,
        };
    }

    private void DeserializeState(RtmMessages.PlayerState playerState)
    {
        Vector3 pos = new Vector3(playerState.PositionX, playerState.PositionY, playerState.PositionZ);
        Vector3 rot = new Vector3(playerState.RotationX, playerState.RotationY, playerState.RotationZ);

        latestCorrectPos = pos;
        onUpdatePos = mSyncTransform.localPosition;

        // Restarting the blend from the current rotation avoids a jump when a new target arrives
        // mid-blend.
        fraction = 0;

        latestCorrectRot = Quaternion.Euler(rot);

        onUpdateRot = mSyncTransform.localRotation;

        mReceivedStates = (EnStates)playerState.States;
        mReceivedSteerAngle = playerState.SteerAngle;
        mReceivedTime = playerState.Time;
    }

    private EnStates States 
    { 
        get 
        {
            if (mEntity.LocalPlayer)
            {
                EnStates states = new EnStates();

                // Locally only StopLights, Horn and Nitro are derived from car input.
                if (null != mCar)
                {
                    if (mCar.BrakeInput > 0.0f)
                    {
                        states |= EnStates.StopLights;
                    }
                    if (mCar.IsHorn)
                    {
                        states |= EnStates.Horn;
                    }
                    if (mCar.NitroInput > 0.0f)
                    {
                        states |= EnStates.Nitro;
                    }
                }

                return states;
            }
            else
            {
                return mReceivedStates;
            }
        } 
    }

    public float SteerAngle
    {
        get
        {
            if (null != mEntity && mEntity.LocalPlayer)
            {
                float reportedSteerAngle = 0.0f;
                if (null != mCar)
                {
                    // Local steer input is scaled by 5 before sending, so remote clients receive
                    // the scaled value.
                    reportedSteerAngle = mCar.Steer * 5.0f;
                }
                return reportedSteerAngle;
            }
            else
            {
                return mReceivedSteerAngle;
            }
        }
    }

    public float RaceTime
    {
        get
        {
            if (null != mEntity && mEntity.LocalPlayer)
            {
                return GameManager.Instance.RaceTime;
            }
            else
            {
                return mReceivedTime;
            }
        }
    }

    public void Update()
    {
        if (mFirstUpdate)
        {
            DoInitialization();
            mFirstUpdate = false;
        }

        // The owning client only sends; it never moves its car from network data.
        if (mEntity.LocalPlayer)
        {
            return;
        }

        // fraction rises by 3 per second, so the rotation blend completes about a third of a
        // second after a state arrives; Quaternion.Lerp clamps values above 1.
        fraction = fraction + Time.deltaTime * 3.0f;

        // Position eases independently with a 0.2 second smooth time, so it keeps following new
        // targets without restarting.
        mSyncTransform.localPosition = Vector3.SmoothDamp(mSyncTransform.localPosition, latestCorrectPos, ref mCurrentPosVel, 0.2f);
        mSyncTransform.localRotation = Quaternion.Lerp(onUpdateRot, latestCorrectRot, fraction);
    }

    public bool IsStateActive(EnStates state)
    {
        // True only when every bit in state is set; for example, Horn | Nitro needs both flags.
        return ((States & state) == state);
    }

}
