/*
 * Checks a typed nickname and submits it through PlayfabManager. It hides the nickname panel on
 * success or shows an error message on failure. The length check uses the trimmed text, which must
 * be 3 to 13 characters long, and the trimmed text is also what gets submitted.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetNickName : MonoBehaviour
{

    [SerializeField] private Text m_errorText;

    [SerializeField] private Text m_inputField;

    private PanelSwitchNotifier panlSwitchNotifier;

    string str_length = "Name must be between \n 3  and 13 characters long.";
    string str_repeatName = "The name has been taken，\nplease choose another name";

    void Start()
    {
        panlSwitchNotifier = gameObject.GetComponent<PanelSwitchNotifier>();
        m_errorText.gameObject.SetActive(false);
    }

    public void NameSubmitted()
    {
        if (m_inputField.text.Trim().Length < 3 || 
            m_inputField.text.Trim().Length > 13 )
        {
            NameFailed(str_length,1);
        }
        else
        {
            PlayfabManager.instance.AttemptSetNickname(m_inputField.text.Trim(), NameEntryComplete);
        }
    }

    /// <summary>
    /// The failure path always passes the length message, but NameFailed replaces it when the error
    /// is 1 or 2.
    /// </summary>
    private void NameEntryComplete(string name,bool complete, bool profanityError, int error)
    {
        if ( complete )
        {
            NameSuccess();
        }
        else
        {
            NameFailed(str_length, error);
        }
    }

    /// <summary>
    /// Error code 1 shows the length message and 2 the taken-name message. Any other code shows
    /// info unchanged.
    /// </summary>
    public void NameFailed( string info , int error )
    {
        m_errorText.gameObject.SetActive(true);
        if (error == 1)
            info = str_length ;
        if(error == 2)
            info = str_repeatName;
        m_errorText.text = info;
    }

    public void NameSuccess()
    {
        PanelManager.Instance.DisableScreen(PanelID.SetNickName);
    }

}
