/*
 * Shows a consent dialog at startup unless Registry already holds acceptance, in which case it
 * loads the intro scene at once. Accepting saves the flag and loads the intro; the other buttons
 * open the privacy policy page or quit.
 */
using UnityEngine;

public class Consent : MonoBehaviour {

    public GameObject Dialog;

    public GameObject Black;

    public GuiEventForwarder ReadPrivacyPolicyButton;
    public GuiEventForwarder AcceptButton;
    public GuiEventForwarder QuitButton;

	private void Start () {
        ReadPrivacyPolicyButton.Pressed += ReadPrivacyPolicyButton_Pressed;
        AcceptButton.Pressed += AcceptButton_Pressed;
        QuitButton.Pressed += QuitButton_Pressed;

        // Black covers the screen while the stored flag is checked and is hidden only when the
        // dialog has to be shown.
        Black.SetActive(true);
        Dialog.SetActive(false);

        if (Registry.ConsentAccepted)
        {
            LoadGame();
        }
        else
        {
            Black.SetActive(false);
            Dialog.SetActive(true);
        }
    }
	
	private void Update () {
	}

    private void LoadGame()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("intro");
    }

    private void ReadPrivacyPolicyButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Application.OpenURL("http://studio.example/privacy-policy");
        }
    }

    private void AcceptButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Dialog.SetActive(false);
            Registry.ConsentAccepted = true;
            Registry.Save();
            LoadGame();
        }
    }

    private void QuitButton_Pressed(bool pressed)
    {
        if (pressed)
        {
            Application.Quit();
        }
    }
}
