using UnityEngine;

public class RegionDetect : MonoBehaviour
{
	public enum ERegion
	{
		Unknown,
		
		US,
		CA,
		AU,
		GB,
		BE,
		NZ,
		ES,
		MX,
		HK,
		CN,
		TW,
		TH,
		JP,
		BR,
		FR,
		DE,
		NL,
		IT,
		RU,
		CH,
		AR,
		BO,
		CL,
		CO,
		PA,
		PR,
		UY,
		VE,
		PE,
		
		Count
	}
	
	[SerializeField] private ERegion m_editorRegion;
	internal ERegion m_currentRegion;

    private const string PPID_Region = "Region";
	
	private DebugLogging logger = new DebugLogging (DebugLogging.DebugTypes.None);
    public static RegionDetect instance {get; private set;}
	
    private void Awake()
	{
		logger.Log ("regiondetectionstarted");

        instance = this;

#if UNITY_EDITOR
		PlayerPrefs.SetString(PPID_Region, m_editorRegion.ToString());
#elif UNITY_ANDROID
		GetAndroidRegion ();
#endif
		DetermineRegion();
	}

	void GetAndroidRegion()
	{
		AndroidJavaClass jcLocale = new AndroidJavaClass("java.util.Locale");
		AndroidJavaObject jLocale = jcLocale.CallStatic<AndroidJavaObject>("getDefault");
		string lang = jLocale.Call<string>("getCountry");
		PlayerPrefs.SetString(PPID_Region, lang);
	}
	
	void DetermineRegion()
	{
		string countryCode = PlayerPrefs.GetString(PPID_Region).ToUpper();
		
		for(ERegion r = ERegion.US; r < ERegion.Count; r = (ERegion)((int)r + 1))
		{
			if(r.ToString() == countryCode)
			{
				m_currentRegion = r;
				break;
			}
		}

        PlayerPrefs.SetString("Reg", countryCode);
		logger.Log ("Region: " + m_currentRegion);
	}
}
