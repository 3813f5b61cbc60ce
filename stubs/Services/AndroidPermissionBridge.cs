// Stands in for the Android permission bridge: the device's runtime permissions, its permission request dialog
// and the app's settings page. Granted permissions are kept in the persistent data path, as the device keeps them
// between runs. A request is granted unless GAME_DENY_PERMISSIONS names the permission (comma separated); a name
// written NAME:N is denied the first N times it is requested in a run and granted after. GAME_DENY_FOREVER=1 makes the denial final ("never ask again"), so no rationale is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class AndroidPermissionBridge : SingletonGameObject<AndroidPermissionBridge>
{
    public enum AndroidPermission
    {
        WRITE_EXTERNAL_STORAGE,
        ACCESS_COARSE_LOCATION
    }

    private readonly HashSet<AndroidPermission> m_requested = new HashSet<AndroidPermission>();
    private readonly Dictionary<AndroidPermission, int> m_denials = new Dictionary<AndroidPermission, int>();

    private static string GrantedFilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "AndroidPermissionsGranted.txt"); }
    }

    private static List<string> Granted
    {
        get { return File.Exists(GrantedFilePath) ? File.ReadAllLines(GrantedFilePath).ToList() : new List<string>(); }
    }

    private bool IsDenied(AndroidPermission permission)
    {
        string denied = Environment.GetEnvironmentVariable("GAME_DENY_PERMISSIONS") ?? string.Empty;
        string[] entry = denied.Split(',').Select(name => name.Trim().Split(':')).FirstOrDefault(parts => parts[0] == permission.ToString());
        if (entry == null) return false;
        int times, count;
        if (entry.Length < 2 || !int.TryParse(entry[1], out times)) return true;
        m_denials.TryGetValue(permission, out count);
        m_denials[permission] = count + 1;
        return count < times;
    }

    public bool IsPermitted(AndroidPermission permission)
    {
        return Granted.Contains(permission.ToString());
    }

    public void RequestPremission(AndroidPermission permission, Action onGranted, Action onDenied)
    {
        m_requested.Add(permission);
        if (IsDenied(permission))
        {
            Debug.Log("Permission " + permission + " denied");
            onDenied.SafeInvoke();
            return;
        }

        Debug.Log("Permission " + permission + " granted");
        File.WriteAllLines(GrantedFilePath, Granted.Union(new[] { permission.ToString() }));
        onGranted.SafeInvoke();
    }

    public bool ShouldShowRequestPermissionRationale(AndroidPermission permission)
    {
        return m_requested.Contains(permission) && !IsPermitted(permission) && Environment.GetEnvironmentVariable("GAME_DENY_FOREVER") != "1";
    }

    public void ShowAppPermissionSettings()
    {
        Debug.Log("Opened the app's permission settings");
    }
}
