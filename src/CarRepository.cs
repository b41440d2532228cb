/*
 * Keeps a name-keyed lookup of the car entries set in CarList and instantiates local or networked
 * car prefabs from it. Awake also publishes this component through the static Instance. Cars are
 * looked up by name, or by list position for the garage, and each method returns null when the car
 * is unknown or the instance lacks the expected component.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarRepository : MonoBehaviour
{
    public List<CarRepoItem> CarList;
    /// <summary>
    /// Filled from CarList in Awake; Dictionary.Add throws on a repeated CarName, so every name in
    /// CarList must be unique.
    /// </summary>
    private Dictionary<string, CarRepoItem> mCars;
    public const string DefaultCar = "G6";

    public static CarRepository Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        mCars = new Dictionary<string, CarRepoItem>();
        foreach (CarRepoItem item in CarList)
        {
            mCars.Add(item.CarName, item);
        }
    }

	private void Start() {
	
	}
	
    public RoarCar CreateCar(string car)
    {
        if (mCars.ContainsKey(car))
        {
            GameObject cObject = Instantiate(mCars[car].Car);
            if (null != cObject)
            {
                cObject.name = mCars[car].CarName;
                return cObject.GetComponent<RoarCar>();
            }
        }

        return null;
    }

    public RoarCar CreateGarageCar(int index)
    {
        if (index >= 0 && index < CarList.Count)
        {
            GameObject cObject = Instantiate(CarList[index].Car);
            if (null != cObject)
            {
                cObject.name = CarList[index].CarName;
                return cObject.GetComponent<RoarCar>();
            }
        }

        return null;
    }

    /// <summary>
    /// Unknown names fall back to DefaultCar, so a remote car with an unlisted name still spawns;
    /// the result is null only when DefaultCar is missing too.
    /// </summary>
    public NetEntity CreateNetCar(string car)
    {
        if (!mCars.ContainsKey(car))
        {
            car = DefaultCar;
        }

        if (mCars.ContainsKey(car))
        {
            GameObject cObject = Instantiate(mCars[car].CarNet);
            if (null != cObject)
            {
                cObject.name = mCars[car].CarName;
                return cObject.GetComponent<NetEntity>();
            }
        }

        return null;
    }

    public bool CarExists(string car)
    {
        return mCars.ContainsKey(car);
    }
}
