using UnityEngine;

/// <summary>
/// The opponent's car (beside NetEntity, RtmView and RtmPlayerSync): shows the opponent's plate and
/// colour as they arrive, and has a show camera like RoarCar's.
/// </summary>
public class RemoteCar : MonoBehaviour
{
    public GameObject FrontShowCam;
    public GameObject LicensePlate;
    public UILabel LicensePlateLabel;
    public Renderer BodyRenderer;
    public int BodyRendererColorMaterialIndex;

    private string mShownPlate;
    private string mShownColor;

    /// <summary>
    /// Checked every frame, as the plate and colour messages may come after the car.
    /// </summary>
    private void Update()
    {
        string plate = NetworkUtils.OpponentLicensePlate;
        if (null != plate && plate != mShownPlate && null != LicensePlate && null != LicensePlateLabel)
        {
            mShownPlate = plate;
            LicensePlate.SetActive(true);
            LicensePlateLabel.text = plate;
        }

        string color = NetworkUtils.OpponentColor;
        if (!string.IsNullOrEmpty(color) && color != mShownColor && null != BodyRenderer && null != UpgradeManager.Instance)
        {
            mShownColor = color;
            Material[] materials = BodyRenderer.materials;
            if (BodyRendererColorMaterialIndex < materials.Length)
            {
                materials[BodyRendererColorMaterialIndex].color = UpgradeManager.Instance.GetColor(color);
            }
        }
    }

    public void SetShowCamActive(bool active)
    {
        if (null != FrontShowCam)
        {
            FrontShowCam.SetActive(active);
        }
    }
}
