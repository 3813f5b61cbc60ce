/*
 * Startup logic that obtains Android permissions and then loads the scene at build index 1. If
 * storage write permission is already granted, the scene loads at once. Otherwise an explanation
 * is shown and storage is requested, then coarse location is requested if missing, and the scene
 * loads whether or not location is granted. A storage denial goes to RecheckAndroidPermissions,
 * which asks again for as long as the system allows a rationale and otherwise sends the user to
 * the app settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{
    private void Start()
    {
        UIControllerBase.runtime.BackButtonBlocked = false;

        AndroidPermissionBridge permissionManager = SingletonGameObject<AndroidPermissionBridge>.Instance;
        if (permissionManager.IsPermitted(AndroidPermissionBridge.AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            ExecuteStartingSequence();
        }
        else
        {
            UIFirstPermissionExplainMessage.Show(
                "MessageExternalStoragePermissionExplanation".Localize(),
                () => {
                    permissionManager.RequestPremission(AndroidPermissionBridge.AndroidPermission.WRITE_EXTERNAL_STORAGE,
                        () => {
                            if (permissionManager.IsPermitted(AndroidPermissionBridge.AndroidPermission.ACCESS_COARSE_LOCATION))
                            {
                                ExecuteStartingSequence();
                            }
                            else
                            {
                                UIFirstPermissionExplainMessage.Show(
                                    "MessageCoarseLocationPermissionExplanation".Localize(),
                                    () => {
                                        // Both the grant and the deny callbacks load the scene, so
                                        // the location permission never blocks startup.
                                        permissionManager.RequestPremission(AndroidPermissionBridge.AndroidPermission.ACCESS_COARSE_LOCATION, 
                                            ExecuteStartingSequence, 
                                            ExecuteStartingSequence);
                                    });
                            }
                        }, 
                        () => {
                            // Storage was denied, so the retry or settings flow takes over and
                            // loads the scene once storage is granted.
                            RecheckAndroidPermissions(ExecuteStartingSequence);
                        });
                });
        }
    }

    /// <summary>
    /// Repeats the storage request until it is granted or the system reports that no rationale
    /// should be shown. Each denial calls this method again, and onSuccess runs only after storage
    /// is granted and the location request has been answered or skipped.
    /// </summary>
    private void RecheckAndroidPermissions(System.Action onSuccess)
    {
        AndroidPermissionBridge permissionManager = SingletonGameObject<AndroidPermissionBridge>.Instance;
        if (!permissionManager.IsPermitted(AndroidPermissionBridge.AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            // Не спрашивает разрешения, потому что никогда не запрашивался или потому что юзер нажал в запросе кнопку "Никогда больше не спрашивать"
            if (permissionManager.ShouldShowRequestPermissionRationale(AndroidPermissionBridge.AndroidPermission.WRITE_EXTERNAL_STORAGE))
            {
                UIRetryPermissionMessage.Show(
                    "MessageRetryExternalStoragePermission".Localize(),
                    () => {
                        permissionManager.RequestPremission(AndroidPermissionBridge.AndroidPermission.WRITE_EXTERNAL_STORAGE,
                            () => {
                                if (permissionManager.IsPermitted(AndroidPermissionBridge.AndroidPermission.ACCESS_COARSE_LOCATION))
                                {
                                    onSuccess.SafeInvoke();
                                }
                                else
                                {
                                    UIFirstPermissionExplainMessage.Show(
                                        "MessageCoarseLocationPermissionExplanation".Localize(),
                                        () => {
                                            permissionManager.RequestPremission(AndroidPermissionBridge.AndroidPermission.ACCESS_COARSE_LOCATION, onSuccess, onSuccess);
                                        });
                                }
                            },
                            () => {
                                RecheckAndroidPermissions(onSuccess);
                            });
                    });
            }
            else // все таки нажал эту кнопку, придется идти в настройки андроида и там включать разрешения
            {
                // The system will not show the request again, so this message's action quits and
                // opens this app's permission settings. No path in this branch calls onSuccess.
                UIPermissionNotGrantedGoToSettingsMessage.Show(
                    "MessageExternalStoragePermissionNotGrantedGoToSettings".Localize(),
                    true,
                    () => {
                        Application.runInBackground = false;
                        Application.Quit();
                        SingletonGameObject<AndroidPermissionBridge>.Instance.ShowAppPermissionSettings();
                    }
                );
            }
        }
        else
        {
            onSuccess.SafeInvoke();
        }
    }

    /// <summary>
    /// Replaces the launcher scene with the scene at build index 1.
    /// </summary>
    private void ExecuteStartingSequence()
    {
        SceneManager.LoadScene(1, LoadSceneMode.Single);
    }
}
