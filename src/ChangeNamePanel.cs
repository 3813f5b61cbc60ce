/*
 * Runs a modal dialog for renaming the selected player profile. Show pre-fills the input with the
 * current name minus its suffix. Each frame, Update caps the input length and decides whether the
 * confirm button is enabled. Confirming plays a rewarded video, then PerformNameChange sends the
 * old and new names to the data storage service. When the server reports success, it updates the
 * profile, saves it locally and, for registered profiles, to the cloud, then closes the dialog and
 * raises EventNameSuccefullyChanged. m_oldUserName, captured in Show, is shared by validation and
 * the request.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChangeNamePanel : UIModalMessage
{
    #region Public events
    /// <summary>
    /// Raised after a confirmed rename has been applied and saved locally.
    /// </summary>
    public Action<ChangeNamePanel> EventNameSuccefullyChanged;
    #endregion


    [SerializeField]
    private InputField m_userNameInputField;

    [SerializeField]
    private Button m_confirmButton;
    [SerializeField]
    private Image m_confirmButtonBackgroundImage;

    /// <summary>
    /// Full current name including its suffix; captured in Show and compared against in
    /// IsUsernameValid.
    /// </summary>
    private string m_oldUserName = string.Empty;


    public static ChangeNamePanel ShowPanel()
    {
        // The cast throws InvalidCastException if the window loaded under this name is not a
        // ChangeNamePanel.
        var window = (ChangeNamePanel)Show("ChangeNamePanel");
        window.Show();
        return window;
    }

    public override void Show()
    {
        base.Show();

        m_oldUserName = GlobalDataKeeper.runtime.selectedProfile.playerName;
        m_userNameInputField.text = GlobalDataKeeper.GetUsernameWithoutSuffix( m_oldUserName );
        // forceSet makes the button visuals match the state even when interactable already has
        // that value, as when the panel is shown again.
        SetConfirmButtonInteractable(IsUsernameValid(m_userNameInputField.text), true);
    }

    void Update()
    {
        string inputFieldText = m_userNameInputField.text;
        // Input longer than 19 characters is cut to 19, so a 25-character name keeps only its
        // first 19.
        if( inputFieldText.Length > 19 )    //Max nickname length
            m_userNameInputField.text = inputFieldText.Substring( 0, 19 );

        SetConfirmButtonInteractable(IsUsernameValid(inputFieldText));
    }

    private void SetConfirmButtonInteractable (bool isInteractable, bool forceSet = false)
    {
        // Skips work when the state is unchanged, so the child graphic scan does not run every
        // frame.
        if (m_confirmButton.interactable != isInteractable || forceSet )
        {
            m_confirmButton.interactable = isInteractable;

            var graphics = m_confirmButton.GetComponentsInChildren<MaskableGraphic>();
            foreach (var graphic in graphics)
            {
                // The background image is switched on or off instead of tinted, while all other
                // graphics go white when enabled and gray when disabled.
                if( m_confirmButtonBackgroundImage == graphic )    //Special case for background for now
                    m_confirmButtonBackgroundImage.enabled = isInteractable;
                else graphic.color = isInteractable? Color.white : Color.gray;
            }
        }
    }

    private bool IsUsernameValid(string name)
    {
        // Valid means at least 3 characters, no leading or trailing whitespace, and different from
        // the current name without its suffix; for example 'Al' fails on length and ' Anna' fails
        // the trim check.
        return name.Length >= 3 && name.Equals(name.Trim()) && !name.Equals(GlobalDataKeeper.GetUsernameWithoutSuffix(m_oldUserName));
    }

    public void OnConfirmButtonClick()
    {
        // The same method is passed for both callbacks, so the rename proceeds whichever one the
        // ads manager invokes.
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(PerformNameChange, PerformNameChange);
    }

    void PerformNameChange()
    {
        IWUIManager.Instance.ShowWindow("LoadingWindow");

        // The server receives the typed name combined with a generated suffix by GlobalDataKeeper,
        // not the bare input.
        string newUserName = GlobalDataKeeper.GetUsernameWithGeneratedSuffix( m_userNameInputField.text );

        var request = new System.Collections.Generic.Dictionary<string, object>();
        request.Add("oldUserName", m_oldUserName);
        request.Add("newUserName", newUserName);

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.PerformCustomActionWithSingleDictionaryResult(
            "changeUserName",
            request,
            delegate(System.Collections.Generic.IDictionary<string, object> response) {
                if( (bool)response["result"] )
                {
                    // The in-memory profile is changed only after the server confirms.
                    GlobalDataKeeper.runtime.selectedProfile.playerName = newUserName;

                    // Stores the local time of this change under a persistent key.
                    SingletonGameObject<PersistentDataManager>.Instance.SetValue<System.DateTime>( "changeName_lastChangeNameDate", System.DateTime.Now );

                    // The player database is opened just before SavePlayers and closed right after
                    // it.
                    SQLSaver.OpenDB( SQLSaver.DBPath_player, false );
                    GlobalDataKeeper.runtime.SavePlayers();
                    SQLSaver.CloseDB();

                    GlobalDataKeeper.runtime.SaveSelectedInventory();

                    // Only registered profiles are saved to the cloud; a failure there is only
                    // logged and does not undo the local rename.
                    if( GlobalDataKeeper.runtime.selectedProfile.IsRegistered )
                    {
                        IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(
                            null,
                            delegate(string saveInventoryError) {
                                Debug.LogError("Failed to save user progress in cloud. Reason: " + saveInventoryError);
                            });
                    }

                    OnCloseButtonClick();
                    UIModalMessage.Show("NameSuccessfullyChanged");

                    EventNameSuccefullyChanged.SafeInvoke(this);
                }else
                {
                    UIModalMessage.Show("FailedToChangeName");
                }

                // Closes the loading window on both the success and refusal branches; the error
                // callback closes it separately.
                IWUIManager.Instance.CloseWindow("LoadingWindow");
            },
            delegate(string changeNameError) {
                IWUIManager.Instance.CloseWindow("LoadingWindow");
                UIModalMessage.Show("FailedToChangeName");
            });
    }

    public void OnCancelButtonClick()
    {
        OnCloseButtonClick();
    }
}
