using UnityEngine;
using UnityEngine.UI;
using PlayFab;

/// <summary>
/// The account login panel: play as a guest, or sign in to (or create) a named account that can be
/// recovered on another device. PlayfabManager shows it when this device has no saved sign-in and
/// hides it once signed in. The buttons call the On...Button methods; a copy in the menu's
/// settings holds the logout button.
/// </summary>
public class AccountLoginPopup : MonoBehaviour
{
    public static AccountLoginPopup instance;

    [SerializeField] private Text m_usernameInput;
    [SerializeField] private Text m_passwordInput;
    [SerializeField] private Text m_errorText;
    [SerializeField] private Button m_guestButton;
    [SerializeField] private Button m_loginButton;
    [SerializeField] private Button m_createAccountButton;

    string str_missing = "Please enter a username \n and a password.";
    string str_wrongPassword = "Wrong username or password.";
    string str_noAccount = "No account has that username.";
    string str_nameTaken = "That username is taken, \n please choose another.";
    string str_badUsername = "Username must be 3 to 20 \n letters or digits.";
    string str_badPassword = "Password must be at least \n 6 characters long.";

    public void Show()
    {
        m_errorText.gameObject.SetActive(false);
        SetButtonsInteractable(true);
        PanelManager.Instance.EnableScreen(PanelID.AccountLogin);
    }

    public void Hide()
    {
        if (PanelManager.Instance.IsScreenEnabled(PanelID.AccountLogin))
        {
            PanelManager.Instance.DisableScreen(PanelID.AccountLogin);
        }
    }

    public void OnGuestButton()
    {
        SetButtonsInteractable(false);
        PlayfabManager.instance.LoginAnonymous();
    }

    public void OnLoginButton()
    {
        SignIn(false);
    }

    public void OnCreateAccountButton()
    {
        SignIn(true);
    }

    /// <summary>
    /// Logout button (in the menu's settings): signs out of chat and KTPlay, then returns to the
    /// splash with this device's sign-in forgotten, so the login panel asks again.
    /// </summary>
    public void OnLogoutButton()
    {
        ChatManager.Instance.Logout();
        KTPlayManager.KTAccountOut();
        SplashScreen.ReturnToSplashScreen(true);
    }

    void SignIn(bool a_createAccount)
    {
        string username = m_usernameInput.text.Trim();
        if (username.Length == 0 || m_passwordInput.text.Length == 0)
        {
            ShowError(str_missing);
            return;
        }
        SetButtonsInteractable(false);
        PlayfabManager.instance.LoginRecoverable(username, m_passwordInput.text, a_createAccount);
    }

    /// <summary>Also reached when the saved named sign-in fails at start-up, so the panel is shown again.</summary>
    public void LoginFailed(PlayFabError a_error)
    {
        Show();
        switch (a_error.Error)
        {
            case PlayFabErrorCode.InvalidUsernameOrPassword:
                ShowError(str_wrongPassword);
                break;
            case PlayFabErrorCode.AccountNotFound:
                ShowError(str_noAccount);
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                ShowError(str_nameTaken);
                break;
            case PlayFabErrorCode.InvalidUsername:
                ShowError(str_badUsername);
                break;
            case PlayFabErrorCode.InvalidPassword:
                ShowError(str_badPassword);
                break;
            default:
                ShowError(a_error.ErrorMessage);
                break;
        }
    }

    void ShowError(string a_message)
    {
        m_errorText.text = a_message;
        m_errorText.gameObject.SetActive(true);
    }

    void SetButtonsInteractable(bool a_interactable)
    {
        m_guestButton.interactable = a_interactable;
        m_loginButton.interactable = a_interactable;
        m_createAccountButton.interactable = a_interactable;
    }
}
