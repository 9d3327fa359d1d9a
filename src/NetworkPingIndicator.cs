/*
 * Shows the Photon round-trip time as "N ms" text and switches on one of three speed indicators.
 * Update refreshes at most once every refreshFrequency seconds, classifies the ping against two
 * thresholds and toggles the indicator objects only when the class changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkPingIndicator : MonoBehaviour
{

    #region Inspector serialized fields

    [Header("Hierarchy")]
    [SerializeField]
    private Text pingTextLabel;
    [SerializeField]
    private GameObject LowSpeedHierarchy;
    [SerializeField]
    private GameObject AverageSpeedHierarchy;
    [SerializeField]
    private GameObject goodSpeedHierarchy;

    [Header("Tuning")]
    [SerializeField]
    private float refreshFrequency = 2f;
    [SerializeField]
    private int goodSpeedMax = 50;
    [SerializeField]
    private int averageSpeedMax = 100;

    #endregion

    #region PRIVATE CONSTS

    private const string FORMAT = "{0} ms";

    #endregion

    private enum Speeds
    {
        Invalid = -1,
        Low,
        Average,
        Good
    }

    private Speeds speed;
    private float nextTimeToRefresh;


    // Use this for initialization
    void Start ()
    {
        // Starting at Invalid means the first classified ping always differs, so the first refresh
        // sets all three indicators.
        speed = Speeds.Invalid;
    }
	
	// Update is called once per frame
	void Update ()
    {
       
        if (Time.time > nextTimeToRefresh)
        {
            // nextTimeToRefresh starts at zero, so the first refresh happens on the first frame
            // where Time.time is above zero.
            nextTimeToRefresh = Time.time + refreshFrequency;

            int pingValue = PhotonNetwork.networkingPeer.RoundTripTime;
            pingTextLabel.text = string.Format(FORMAT, pingValue);
            Speeds newSpeed;
            if (pingValue < goodSpeedMax)
            {
                newSpeed = Speeds.Good;
            }
            else if (pingValue < averageSpeedMax)
            {
                newSpeed = Speeds.Average;
            }
            else
            {
                newSpeed = Speeds.Low;
            }

            // The indicators are left untouched while the speed class stays the same.
            if (newSpeed != speed)
            {
                speed = newSpeed;

                goodSpeedHierarchy.SetActive(speed == Speeds.Good);
                AverageSpeedHierarchy.SetActive(speed == Speeds.Average);
                LowSpeedHierarchy.SetActive(speed == Speeds.Low);
            }


        }
        

    }



}
