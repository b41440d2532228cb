/*
 * Starts the networking layer and loads the garage scene asynchronously. While loading, it slides
 * LoadingIcon along LoadingBar and widens the bar in proportion to load progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Intro : MonoBehaviour
{
    public UIWidget LoadingBar;

    public GameObject LoadingIcon;

    private float mSmoothedStatus;

    private AsyncOperation mLoadLevelOp;

    // Use this for initialization
    void Start()
    {
        NetworkUtils.Initialize();

        mLoadLevelOp = SceneManager.LoadSceneAsync("garage");
        LoadingIcon.transform.localPosition = new Vector3(
    -NGUITools.screenSize.x / 2,
    LoadingIcon.transform.localPosition.y,
    LoadingIcon.transform.localPosition.z);
    }

    // Update is called once per frame
    void Update()
    {
        if (null != mLoadLevelOp)
        {
            // This is a fixed bar width, and -w / 2 is integer math, giving -640 as the left edge.
            var w = 1280;

            // progress can't reach 90% the mLoadLevelOp is set inactive
            mSmoothedStatus = mLoadLevelOp.progress + 0.05f;

            // With progress 0.45 the status is 0.5, so the icon sits at x 0 and the bar is 640
            // wide.
            LoadingIcon.transform.localPosition = new Vector3(
                -w / 2 + w * mSmoothedStatus,
                LoadingBar.transform.localPosition.y,
                LoadingBar.transform.localPosition.z);

            LoadingBar.width = (int)(w * mSmoothedStatus);
        }
    }
}
