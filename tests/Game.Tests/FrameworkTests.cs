/*
 * Tests drive the launcher's permission flow, the language choice and key lookup, the modal
 * messages and the back-button callback stack through the engine, asserting on live scene objects
 * and on lines the engine prints. Each test adds components with Add, advances a frame with
 * Engine.Step and finds windows by type through Live. Some tests set environment variables that
 * decide which permissions are denied, whether a denial is permanent and which system language is
 * reported. Dispose clears these variables before the base cleanup.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FrameworkTests : EngineTest
{
    /// <summary>
    /// Environment variables are process-wide, so the three that tests below may set are reset here
    /// or they would carry into later tests. GAME_PLATFORM is not reset here; the test that sets it
    /// clears it inline.
    /// </summary>
    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DENY_PERMISSIONS", null);
        Environment.SetEnvironmentVariable("GAME_DENY_FOREVER", null);
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
        base.Dispose();
    }

    /// <summary>
    /// Unity's FindObjectOfType returns null when no active object of type T exists, and tests use
    /// that null to assert that a window has closed.
    /// </summary>
    private static T Live<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// Includes inactive children and takes the first Text found; First throws if the message has
    /// no Text at all.
    /// </summary>
    private static string TextOf(Component message)
    {
        return message.GetComponentsInChildren<Text>(true).First().text;
    }

    [Fact]
    public void LaunchExplainsAndRequestsBothPermissionsThenLoadsTheGame()
    {
        // Two explanation messages appear in turn, storage first and coarse location second. The
        // scene load waits until the second is closed, then loads scene 1 and leaves no modal
        // open.
        Add<Launcher>();
        Engine.Step();
        Assert.Equal("MessageExternalStoragePermissionExplanation".Localize(), TextOf(Live<UIFirstPermissionExplainMessage>()));

        Live<UIFirstPermissionExplainMessage>().OnCloseButtonClick();
        Engine.Step();
        Assert.Equal("MessageCoarseLocationPermissionExplanation".Localize(), TextOf(Live<UIFirstPermissionExplainMessage>()));
        Assert.False(Printed("LoadScene"));

        Live<UIFirstPermissionExplainMessage>().OnCloseButtonClick();
        Engine.Step();
        Assert.True(Printed("LoadScene 1"));
        Assert.Null(Live<UIModalMessage>());
    }

    [Fact]
    public void LaunchWithStorageGrantedLoadsAtOnce()
    {
        // A permissions file in DataPath that lists WRITE_EXTERNAL_STORAGE marks storage as
        // already granted. One step is then enough to load scene 1 without any modal.
        File.WriteAllLines(Path.Combine(DataPath, "AndroidPermissionsGranted.txt"), new[] { "WRITE_EXTERNAL_STORAGE" });
        Add<Launcher>();
        Engine.Step();
        Assert.True(Printed("LoadScene 1"));
        Assert.Null(Live<UIModalMessage>());
    }

    [Fact]
    public void DeniedStorageOffersRetryAndItsCloseQuits()
    {
        // With storage denied, closing the explanation leads to the retry message. Retry asks
        // again, so the denial line is printed twice: once for the first request and once for the
        // retry.
        Environment.SetEnvironmentVariable("GAME_DENY_PERMISSIONS", "WRITE_EXTERNAL_STORAGE");
        Add<Launcher>();
        Engine.Step();
        Live<UIFirstPermissionExplainMessage>().OnCloseButtonClick();
        Engine.Step();
        Live<UIRetryPermissionMessage>().OnRetryButtonClick();
        Engine.Step();
        Assert.Equal(2, Engine.Output.Count(line => line == "Permission WRITE_EXTERNAL_STORAGE denied"));

        // Closing the retry message requests quit and never loads a scene.
        Live<UIRetryPermissionMessage>().OnCloseButtonClick();
        Assert.True(Engine.QuitRequested);
        Assert.False(Printed("LoadScene"));
    }

    [Fact]
    public void StorageDeniedForGoodSendsToSettings()
    {
        Environment.SetEnvironmentVariable("GAME_DENY_PERMISSIONS", "WRITE_EXTERNAL_STORAGE");
        // GAME_DENY_FOREVER makes the denial final, so no retry message appears. The
        // go-to-settings message is shown instead, and its button opens the app's permission
        // settings and quits.
        Environment.SetEnvironmentVariable("GAME_DENY_FOREVER", "1");
        Add<Launcher>();
        Engine.Step();
        Live<UIFirstPermissionExplainMessage>().OnCloseButtonClick();
        Engine.Step();
        Assert.Null(Live<UIRetryPermissionMessage>());

        Live<UIPermissionNotGrantedGoToSettingsMessage>().OnSettingsButtonClick();
        Assert.True(Engine.QuitRequested);
        Assert.True(Printed("Opened the app's permission settings"));
    }

    [Fact]
    public void LanguageComesFromTheSystemSettingFollowsTheDebuggerAndIsSaved()
    {
        // With the system language set to Russian, the debugger starts with the Russian label text
        // and the Russian logo active.
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Russian");
        var debugger = Add<LanguageDebugger>();
        Text label = debugger.transform.Find("UnlimitedLabel").GetComponent<Text>();
        DynamicTextLocalizer taskLabel = debugger.GetComponentInChildren<DynamicTextLocalizer>(true);
        Assert.Equal("Безлимит", label.text);
        Assert.True(debugger.transform.Find("Logo").Find("LogoRussian").gameObject.activeSelf);

        // The task label gets its key before the switch, so the switch can be seen re-localizing
        // dynamic text as well as static labels. The chosen language is then saved in lowercase
        // under localization_selectedLanguage.
        taskLabel.SetValues("Description1");
        debugger.SwitchToEng();
        Assert.Equal("Unlimited", label.text);
        Assert.Equal("Win 3 fights in the arena.", taskLabel.GetComponent<Text>().text);
        Assert.False(debugger.transform.Find("Logo").Find("LogoRussian").gameObject.activeSelf);

        string saved;
        Assert.True(SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localization_selectedLanguage", out saved));
        Assert.Equal("english", saved);
    }

    [Fact]
    public void SavedLanguageWinsAndUnknownLanguagesFallBackToEnglish()
    {
        // A saved choice outranks the system language: with russian stored and GAME_LANGUAGE set
        // to English, the manager still reports russian.
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", "russian");
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", "English");
        Assert.Equal("russian", SingletonGameObject<LocalizationService>.Instance.Manager.CurrentLanguageName);

        // Deleting PersistentData.json after the reset removes the saved choice. The unknown
        // system language French is then logged as not found, English is used and the English logo
        // is shown.
        Engine.Reset();
        File.Delete(Path.Combine(DataPath, "PersistentData.json"));
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", "French");
        var debugger = Add<LanguageDebugger>();
        Assert.Equal("english", SingletonGameObject<LocalizationService>.Instance.Manager.CurrentLanguageName);
        Assert.True(Printed("language french not found"));
        Assert.True(debugger.transform.Find("Logo").Find("LogoEnglish").gameObject.activeSelf);
    }

    [Fact]
    public void UnknownKeyIsLoggedAndGivesTheErrorText()
    {
        // An unknown key yields LocalizationManager.LocalizationErrorText rather than the key
        // itself, and the failure is logged with the key in quotes.
        Assert.Equal(LocalizationManager.LocalizationErrorText, "NoSuchKey".Localize());
        Assert.True(Printed("Failed to localize key 'NoSuchKey'"));
    }

    [Fact]
    public void ArabicTextsPassThroughFarsiCorrector()
    {
        // The expected text is the FarsiCorrector output of the raw string, so the label holds the
        // corrected form. The Arabic logo slot shows m_notLocalizedObject.
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Arabic");
        var debugger = Add<LanguageDebugger>();
        Assert.Equal(FarsiCorrector.GetCorrectedFarsiString("غير محدودة"), debugger.GetComponentInChildren<Text>(false).text);
        Assert.True(debugger.transform.Find("Logo").Find("m_notLocalizedObject").gameObject.activeSelf);
    }

    [Fact]
    public void MessagesDoWhatTheirButtonsSay()
    {
        // The play-now click raises the event with the message itself, prints an OpenURL for the
        // store link and destroys the message by the next step. Unity's overloaded == makes the
        // destroyed message compare equal to null.
        var crossPromo = Add<UICrossPromoMessage>();
        UICrossPromoMessage clicked = null;
        crossPromo.EventPlayNowButtonClicked += message => clicked = message;
        crossPromo.OnPlayNowButtonClick();
        Engine.Step();
        Assert.True(Printed("OpenURL https://play.google.com/"));
        Assert.Same(crossPromo, clicked);
        Assert.True(crossPromo == null);
        // With GAME_PLATFORM set to IPhonePlayer, the same button opens the other store link. The
        // variable is cleared at once because Dispose does not reset it.
        Environment.SetEnvironmentVariable("GAME_PLATFORM", "IPhonePlayer");
        Add<UICrossPromoMessage>().OnPlayNowButtonClick();
        Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
        Assert.True(Printed("OpenURL https://apps.apple.com/"));

        // OK on the medals message runs the top back-button callback, and Yes on the exit
        // confirmation requests quit.
        Add<UIController>();
        bool back = false;
        UIController.runtime.AddBackButtonCallback(() => back = true);
        Add<WinInMultiplayerToEarnMedalsMessage>().OnOkButtonClick();
        Assert.True(back);

        Add<UIConfirmGameExitMessage>().OnYesButtonClick();
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EscapeRunsTheLastBackCallbackUnlessBlocked()
    {
        // Callbacks are kept as a stack. The third is popped without running, so the first Escape
        // runs the second. While BackButtonBlocked is true, Escape does nothing. Once it is
        // unblocked, the next Escape runs the first callback, which gives secondfirst.
        Add<UIController>();
        string ran = "";
        UIControllerBase.runtime.AddBackButtonCallback(() => ran += "first");
        UIControllerBase.runtime.AddBackButtonCallback(() => ran += "second");
        UIControllerBase.runtime.AddBackButtonCallback(() => ran += "popped");
        UIControllerBase.runtime.PopCallbackWithoutInvoke();

        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Equal("second", ran);

        UIControllerBase.runtime.BackButtonBlocked = true;
        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Equal("second", ran);

        UIControllerBase.runtime.BackButtonBlocked = false;
        Input.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Equal("secondfirst", ran);
    }
}
