using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a race: puts the user's car on the start line, counts down, drives the traffic, counts
/// overtakes and combos, handles crashes, pause and the finish with its money. Online it also
/// makes the opponent's car, shares the traffic and the hits, and chooses the winner.
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum EnGameMode
    {
        Single,
        Multi,
        Demo,
        Garage
    }

    public enum EnRaceState
    {
        Ready,
        Starting,
        Running,
        Paused,
        Finished
    }

    public enum EnWinner
    {
        None,
        User,
        Opponent
    }

    /// <summary>
    /// Version of the online protocol, packed into the variant with the track.
    /// </summary>
    private const uint ProtocolVersion = 1;
    private static readonly string[] Tracks = { "road1", "s", "t1" };
    private const float TrafficStartGap = 60f;
    private const int ScorePerMoney = 10;

    public Transform Stage1;
    public GameObject FinishLine;
    public GameObject NitroSound;
    public List<GameObject> TrafficCarPrefabs;
    public List<float> LanePositions;
    public float TrafficSpeedMs = 10f;
    public int PointsPerOvertake = 50;
    public float ComboTime = 2f;
    public int FinishBonus = 500;
    public int WinnerBonus = 1000;

    public event Action GameStateChanged;
    public event Action<bool> OverTook;
    public event Action FatalCrashedSinglePlayerPre;
    public event Action FatalCrashedSinglePlayer;
    public event Action PreFinish;

    private List<TrafficItem> mTraffic = new List<TrafficItem>();
    private EnRaceState mRaceState;
    private EnRaceState mStateBeforePause;
    private float mLastOvertakeTime = -1000f;
    private bool mReachedFinish;
    private EnWinner mWinner;
    private NetEntity mOpponentCar;
    private int mCrashIndex;

    public static GameManager Instance { get; private set; }
    public static EnGameMode GameMode { get; set; }

    public RoarCar UserCar { get; private set; }
    public int SecondsToStart { get; private set; }
    public float StartTime { get; private set; }
    public float FinishTime { get; private set; }
    public int Score { get; private set; }
    public int CurrentCombo { get; private set; }
    public int LastOvertookScore { get; private set; }
    public bool ContinueAfterCrashSingleplayer { get; set; }
    public int SessionOvertakeMoney { get; private set; }
    public int SessionFinishedMoney { get; private set; }
    public int SessionTotalMoney { get; private set; }

    public EnRaceState RaceState
    {
        get
        {
            return mRaceState;
        }
        private set
        {
            mRaceState = value;
            if (null != GameStateChanged)
            {
                GameStateChanged();
            }
        }
    }

    /// <summary>
    /// 0 before the start (also when paused in the countdown), the running (scaled) time while
    /// racing, the finish time after.
    /// </summary>
    public float RaceTime
    {
        get
        {
            if (0f == StartTime)
            {
                return 0f;
            }

            return (RaceState == EnRaceState.Finished ? FinishTime : Time.time) - StartTime;
        }
    }

    /// <summary>
    /// 1 at an overtake, falling to 0 over ComboTime.
    /// </summary>
    public float ComboRemainingTimeNormalized
    {
        get
        {
            return Mathf.Clamp01(1f - (Time.time - mLastOvertakeTime) / ComboTime);
        }
    }

    /// <summary>
    /// Fixed when the user finishes (ahead unless the opponent had finished in a lower time);
    /// before that the opponent leads once they have finished.
    /// </summary>
    public EnWinner MultiplayerWinner
    {
        get
        {
            if (EnWinner.None != mWinner)
            {
                return mWinner;
            }

            return NetworkUtils.OpponentFinishedAtTime > 0f ? EnWinner.Opponent : EnWinner.None;
        }
    }

    public int SessionOvertakeMoneyOpponent
    {
        get
        {
            return NetworkUtils.OpponentScore / ScorePerMoney;
        }
    }

    public int SessionFinishedMoneyOpponent
    {
        get
        {
            if (NetworkUtils.OpponentFinishedAtTime <= 0f)
            {
                return 0;
            }

            return MultiplayerWinner == EnWinner.Opponent ? WinnerBonus : FinishBonus;
        }
    }

    public int SessionTotalMoneyOpponent
    {
        get
        {
            return SessionOvertakeMoneyOpponent + SessionFinishedMoneyOpponent;
        }
    }

    /// <summary>
    /// The protocol's version times 100 plus the track's number (from 1, 0 for an unknown track).
    /// </summary>
    public static uint GenerateMultiplayerVariant(string track)
    {
        return ProtocolVersion * 100 + (uint)(Array.IndexOf(Tracks, track) + 1);
    }

    public static bool IsVariantSupportedProtocol(uint variant)
    {
        return variant / 100 == ProtocolVersion;
    }

    /// <summary>
    /// The track packed in the variant, or an empty string.
    /// </summary>
    public static string ExtractTrackNameFromVariant(uint variant)
    {
        uint track = variant % 100;
        return track >= 1 && track <= Tracks.Length ? Tracks[track - 1] : string.Empty;
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Puts the chosen car, with its upgrades, colour and plate, on the start line (online the
    /// follower one lane to the left), makes the traffic where this phone owns it and starts the
    /// countdown.
    /// </summary>
    private void Start()
    {
        bool multi = GameMode == EnGameMode.Multi;
        UserCar = CarRepository.Instance.CreateCar(Registry.CurrentCar);
        if (null == UserCar)
        {
            UserCar = CarRepository.Instance.CreateCar(CarRepository.DefaultCar);
        }

        UserCar.transform.position = StartPosition(!multi || NetworkUtils.IamLeader);
        UpgradeManager.Instance.ApplyOwnedUpgrades(UserCar);
        UserCar.SetBodyColor(UpgradeManager.Instance.GetColor(Registry.GetCarColor(Registry.CurrentCar)));
        UserCar.SetLicensePlate(Registry.LicensePlate);
        UserCar.PrepareStart();
        UserCar.CollisionEntered += OnUserCarCollision;

        if (multi)
        {
            NetEntity entity = UserCar.gameObject.AddComponent<NetEntity>();
            entity.LocalPlayer = true;
            RegisterView(entity, NetworkUtils.User, NetworkUtils.IamLeader);
            UserCar.gameObject.AddComponent<RtmPlayerSync>();
            NetworkUtils.SendColor();
            NetworkUtils.Ready();
        }

        if (!multi || NetworkUtils.IamLeader)
        {
            RtmMessages.TrafficCarList list = CreateTrafficList();
            if (multi)
            {
                NetworkUtils.SendTrafficCars(list);
            }

            SpawnTraffic(list);
        }

        StartCoroutine(CountdownCoroutine());
    }

    private void OnDestroy()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Stage1's position for the leader (and single player), one lane (3 m) to the left for the
    /// other car.
    /// </summary>
    private Vector3 StartPosition(bool leader)
    {
        return Stage1.position + (leader ? Vector3.zero : new Vector3(-3f, 0f, 0f));
    }

    /// <summary>
    /// The leader's car has view 1 and the other car view 2, on both phones.
    /// </summary>
    private void RegisterView(NetEntity entity, RtmParticipant owner, bool leaderCar)
    {
        RtmView view = entity.GetComponent<RtmView>();
        if (null == view)
        {
            view = entity.gameObject.AddComponent<RtmView>();
        }

        view.OwnerParticipant = owner;
        view.ViewId = (byte)(leaderCar ? 1 : 2);
        if (null != owner)
        {
            owner.Entity = entity;
        }

        NetworkUtils.Rtm.UpdateEntityViewDictionary(entity, view);
    }

    /// <summary>
    /// A second of Ready, then 3, 2, 1 a second each and Running at 0. Online the first number
    /// holds until the opponent is ready and the traffic is here.
    /// </summary>
    private IEnumerator CountdownCoroutine()
    {
        SecondsToStart = -1;
        RaceState = EnRaceState.Ready;
        yield return new WaitForSeconds(1f);

        SecondsToStart = 3;
        RaceState = EnRaceState.Starting;
        while (GameMode == EnGameMode.Multi && !(NetworkUtils.OpponentIsReady && mTraffic.Count > 0))
        {
            yield return null;
        }

        while (SecondsToStart > 0)
        {
            yield return new WaitForSeconds(1f);
            SecondsToStart--;
        }

        StartTime = Time.time;
        RaceState = EnRaceState.Running;
    }

    /// <summary>
    /// The list as the leader makes it: CarCount cars spread evenly from a gap after the start
    /// line to the finish, each of a random prefab. The lanes cycle through all but the last
    /// one, which stays free, so a driver who changes lane can reach the finish.
    /// </summary>
    public RtmMessages.TrafficCarList CreateTrafficList()
    {
        RtmMessages.TrafficCarList list = RtmMessages.TrafficCarList.Create();
        float start = Stage1.position.z + TrafficStartGap;
        float step = (FinishLine.transform.position.z - start) / list.Cars.Length;
        for (int i = 0; i < list.Cars.Length; i++)
        {
            list.Cars[i].CarId = (byte)UnityEngine.Random.Range(0, TrafficCarPrefabs.Count);
            list.Cars[i].LaneIndex = (byte)(i % Mathf.Max(1, LanePositions.Count - 1));
            list.Cars[i].PositionZ = start + step * i + UnityEngine.Random.Range(0f, step / 3f);
        }

        return list;
    }

    /// <summary>
    /// Each car is named Traffic and its index in the list, the index the online hits share.
    /// </summary>
    private void SpawnTraffic(RtmMessages.TrafficCarList list)
    {
        foreach (RtmMessages.TrafficCar car in list.Cars)
        {
            GameObject go = Instantiate(TrafficCarPrefabs[car.CarId % TrafficCarPrefabs.Count]);
            go.transform.position = new Vector3(LanePositions[car.LaneIndex % LanePositions.Count], Stage1.position.y, car.PositionZ);
            go.name = "Traffic" + mTraffic.Count;
            mTraffic.Add(new TrafficItem { Car = go });
        }
    }

    private void Update()
    {
        if (GameMode == EnGameMode.Multi)
        {
            UpdateMultiplayer();
        }

        if (ContinueAfterCrashSingleplayer)
        {
            ContinueAfterCrashSingleplayer = false;
            Respawn(mCrashIndex);
        }

        if (RaceState != EnRaceState.Running)
        {
            return;
        }

        float userX = UserCar.transform.position.x;
        float userZ = UserCar.transform.position.z;
        foreach (TrafficItem item in mTraffic)
        {
            Transform t = item.Car.transform;
            t.position += new Vector3(0f, 0f, TrafficSpeedMs * Time.deltaTime);
            if (!item.Passed && !item.Hit && userZ > t.position.z)
            {
                item.Passed = true;
                Overtake(userX < t.position.x);
            }
        }

        if (userZ >= FinishLine.transform.position.z)
        {
            mReachedFinish = true;
            if (null != PreFinish)
            {
                PreFinish();
            }

            FinishGame();
        }
    }

    /// <summary>
    /// The follower builds the leader's traffic once it has come; the opponent's car appears
    /// once their Setup has.
    /// </summary>
    private void UpdateMultiplayer()
    {
        if (0 == mTraffic.Count && NetworkUtils.ReceivedTrafficList.HasValue)
        {
            SpawnTraffic(NetworkUtils.ReceivedTrafficList.Value);
        }

        if (null == mOpponentCar && NetworkUtils.OpponentIsReady && null != NetworkUtils.Rtm)
        {
            mOpponentCar = CarRepository.Instance.CreateNetCar(NetworkUtils.OpponentCar);
            mOpponentCar.transform.position = StartPosition(!NetworkUtils.IamLeader);
            RegisterView(mOpponentCar, NetworkUtils.Opponent, !NetworkUtils.IamLeader);
        }
    }

    /// <summary>
    /// Counts a pass: the combo grows when it comes within ComboTime of the last one.
    /// </summary>
    private void Overtake(bool isLeft)
    {
        CurrentCombo = Time.time - mLastOvertakeTime <= ComboTime ? CurrentCombo + 1 : 1;
        mLastOvertakeTime = Time.time;
        LastOvertookScore = PointsPerOvertake * CurrentCombo;
        Score += LastOvertookScore;
        UserCar.StepUpNitro();
        if (null != OverTook)
        {
            OverTook(isLeft);
        }
    }

    /// <summary>
    /// A traffic car hit while racing is out of the overtakes. Single player: a fatal crash for
    /// GuiInGame to decide on. Online: the car comes back past it at once, it leaves the road
    /// and the other phone is told.
    /// </summary>
    private void OnUserCarCollision(Collision collision)
    {
        int index = mTraffic.FindIndex(item => item.Car == collision.gameObject);
        if (index < 0 || mTraffic[index].Hit || RaceState != EnRaceState.Running)
        {
            return;
        }

        mTraffic[index].Hit = true;
        if (GameMode == EnGameMode.Multi)
        {
            Respawn(index);
            NetworkUtils.SendHitAICar(index);
            return;
        }

        mCrashIndex = index;
        if (null != FatalCrashedSinglePlayerPre)
        {
            FatalCrashedSinglePlayerPre();
        }

        if (null != FatalCrashedSinglePlayer)
        {
            FatalCrashedSinglePlayer();
        }
    }

    /// <summary>
    /// The user's car comes back in its lane 8 m past the wreck, which leaves the road.
    /// </summary>
    private void Respawn(int index)
    {
        UserCar.CrashRespawn(UserCar.transform.position.x, mTraffic[index].Car.transform.position.z + 8f);
        HitAICarRemote(index);
    }

    /// <summary>
    /// Takes that traffic car off the road; it no longer counts for overtakes.
    /// </summary>
    public void HitAICarRemote(int index)
    {
        if (index >= 0 && index < mTraffic.Count)
        {
            mTraffic[index].Hit = true;
            mTraffic[index].Car.SetActive(false);
        }
    }

    public void PauseGame()
    {
        if (RaceState == EnRaceState.Running || RaceState == EnRaceState.Starting)
        {
            mStateBeforePause = RaceState;
            Time.timeScale = 0f;
            RaceState = EnRaceState.Paused;
        }
    }

    public void ResumeGame()
    {
        if (RaceState == EnRaceState.Paused)
        {
            Time.timeScale = 1f;
            RaceState = mStateBeforePause;
        }
    }

    public void PauseFake()
    {
        Time.timeScale = 0f;
    }

    public void ResumeFake()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Ends the race once: the money (score, plus the finish or winner bonus when the line was
    /// reached) is added and saved with the distance, and the score is reported.
    /// </summary>
    public void FinishGame()
    {
        if (RaceState == EnRaceState.Finished)
        {
            return;
        }

        FinishTime = Time.time;
        bool multi = GameMode == EnGameMode.Multi;
        if (multi && mReachedFinish)
        {
            float opponentTime = NetworkUtils.OpponentFinishedAtTime;
            mWinner = opponentTime > 0f && opponentTime < FinishTime - StartTime ? EnWinner.Opponent : EnWinner.User;
        }

        SessionOvertakeMoney = Score / ScorePerMoney;
        SessionFinishedMoney = mReachedFinish ? (mWinner == EnWinner.User ? WinnerBonus : FinishBonus) : 0;
        SessionTotalMoney = SessionOvertakeMoney + SessionFinishedMoney;
        Registry.Money += SessionTotalMoney;
        Registry.TotalDistance += (int)UserCar.DistanceM;
        if (mWinner == EnWinner.User)
        {
            Registry.MultiplayerWinCount++;
        }

        Registry.Save();
        RaceState = EnRaceState.Finished;

        if (null != NetworkUtils.Rtm)
        {
            NetworkUtils.Rtm.ReportScore(RacingOnline.GPGSIds.leaderboard_top_scores, Score);
            if (multi)
            {
                NetworkUtils.Finish();
            }
        }
    }

    /// <summary>
    /// One traffic car of the race: passed once overtaken, hit once crashed into.
    /// </summary>
    private class TrafficItem
    {
        public GameObject Car;
        public bool Passed;
        public bool Hit;
    }
}
