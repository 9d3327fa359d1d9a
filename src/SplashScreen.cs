/*
 * Drives the first screen: it starts PlayFab setup and the menu music, and eases a loading bar
 * toward PlayfabManager's reported progress. ReturnToSplashScreen tears down the persistent
 * managers and audio objects, optionally wipes saved preferences, then reloads the splash scene so
 * setup runs again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour {

    public PopupWindowUI popupUI;
    
    [SerializeField] private Slider loadingBar;
    [SerializeField] [Range(0.0001f,1.0f)] private float inverseLerpSpeed;

    public static SplashScreen instance;

    void Awake()
    {
        instance = this;
    }


    // Use this for initialization
    void Start () {
        AccountLoginPopup.instance = PanelManager.Instance.panels[(int)PanelID.AccountLogin].GetComponent<AccountLoginPopup>();
        PlayfabManager.instance.Initialise();


        MusicManager.instance.MusicMainMenu();
    }

    // Update is called once per frame
    void Update()
    {
        // The factor 1 − inverseLerpSpeed^deltaTime does not depend on frame rate. With
        // inverseLerpSpeed set to 0.01, about 99% of the gap to loadPercent closes each second.
        loadingBar.value = Mathf.Lerp(loadingBar.value, PlayfabManager.instance.loadPercent, 1 - Mathf.Pow(inverseLerpSpeed, Time.deltaTime));

    }

    public static void ReturnToSplashScreen( bool a_logout )
    {
        PlayFab.Internal.PlayFabHttp._internalHttp.AuthKey = null;
        Destroy(PlayFab.Internal.SingletonMonoBehaviour<PlayFab.Internal.PlayFabHttp>.instance.gameObject);
        Destroy(PhotonNetworkManager.instance.gameObject);
        Destroy(MusicManager.instance.gameObject);
        Destroy(AudioSnapshotManager.instance.gameObject);
        AudioObject[] tmp_ao = FindObjectsOfType<AudioObject>();
        for( int i = 0; i < tmp_ao.Length;i++ )
        {
            Destroy(tmp_ao[i].gameObject);
        }

        // Static references are nulled along with the destroyed objects, so the reloaded scene
        // does not start with stale singletons.
        PhotonNetworkManager.instance = null;

        Destroy(Global.instance.gameObject);
        Destroy(PlayfabManager.instance.gameObject);

        Global.instance = null;
        instance = null;

        // If the player had attempted to logout, we need to use the PlayerPrefs to return the credentials screen to normal.
        if( a_logout == true )
        {
            // Deleting every saved preference on logout resets the credentials screen, along with
            // all other stored settings.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }


        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.S_0_SPLASH_SCREEN);
        return;
    }
}
