using UnityEngine;

/// <summary>
/// Shows one car of the repository in the garage, in showroom mode with its owned upgrades, saved
/// colour and the player's plate, and steps through the cars.
/// </summary>
public class GarageManager : MonoBehaviour
{
    /// <summary>
    /// True until the first garage load of this run; GuiInGarage clears it.
    /// </summary>
    public static bool GarageFirstLoadInThisRun = true;

    public static GarageManager Instance { get; private set; }

    /// <summary>
    /// The car on show; its name is its CarName.
    /// </summary>
    public RoarCar CurrentCar { get; private set; }

    private int mCarIndex;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The repository fills its list in Awake, so the first car is made here. The car named
    /// Registry.CurrentCar is shown, the first of the list when that name is unknown.
    /// </summary>
    private void Start()
    {
        int index = CarRepository.Instance.CarList.FindIndex(item => item.CarName == Registry.CurrentCar);
        ShowCar(Mathf.Max(index, 0));
    }

    public void NextCar()
    {
        ShowCar((mCarIndex + 1) % CarRepository.Instance.CarList.Count);
    }

    public void PreviousCar()
    {
        int count = CarRepository.Instance.CarList.Count;
        ShowCar((mCarIndex + count - 1) % count);
    }

    /// <summary>
    /// Replaces the shown car with the car at that index of CarList.
    /// </summary>
    private void ShowCar(int index)
    {
        if (null != CurrentCar)
        {
            Destroy(CurrentCar.gameObject);
        }

        mCarIndex = index;
        CurrentCar = CarRepository.Instance.CreateGarageCar(index);
        if (null != CurrentCar)
        {
            CurrentCar.EnterShowroomMode();
            UpgradeManager.Instance.ApplyOwnedUpgrades(CurrentCar);
            CurrentCar.SetBodyColor(UpgradeManager.Instance.GetColor(Registry.GetCarColor(CurrentCar.name)));
            CurrentCar.SetLicensePlateGarage(Registry.LicensePlate);
        }
    }
}
