/*
 * Spawns a chicken scene on a timer and rewards the player with silver or gold when a left click
 * hits it. Each frame, Update turns a click into a screen point for CheckChicken and then calls
 * SpawnChickenIfNeeded, which creates the prefab once enough seconds have passed since the
 * profile's LastChickenDeathDate. A hit destroys the scene and clears m_chickenSpawned. It picks a
 * currency and amount, shows effects, records the death time and saves the profile locally, and to
 * the cloud for registered users. Finally it refreshes the UI, plays a sound, logs analytics and
 * raises EventChickenKilled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChickenController : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of each hit handled by CheckChicken, after the reward has been saved.
    /// </summary>
    public static Action EventChickenKilled;

    [SerializeField] private GameObject ChickenScenePrefab;

    /// <summary>
    /// Compared with the tag of every object the click ray passes through; only a match counts as a
    /// chicken hit.
    /// </summary>
    [SerializeField] private string ChickenTag;

    [SerializeField] private GameObject DeathChickenEffect_Silver;

    [SerializeField] private GameObject DeathChickenEffect_Gold;

    [SerializeField] private GameObject TextMessageEffect;
    
    /// <summary>
    /// Seconds that must pass after the recorded death before a new chicken scene is spawned; the
    /// default 7200 is two hours.
    /// </summary>
    [SerializeField] private int m_shickenSpawnPeriod = 7200;

    /// <summary>
    /// Weight given to key 0 (silver) when the outcome is drawn; it is used together with
    /// m_goldOutcomeWeight.
    /// </summary>
    [SerializeField] private int m_silverOutcomeWeight = 20;

    [SerializeField] private int m_goldOutcomeWeight = 1;

    /// <summary>
    /// x is the lowest reward and the first argument to the Gaussian draw in GetRandomizedOutcome;
    /// y is the highest reward, and y / 3.5 is the second argument.
    /// </summary>
    [SerializeField] private Vector2 m_silverOutcomeRange = new Vector2(30f, 300f);

    /// <summary>
    /// With both ends at 1, every gold reward is exactly 1, because GetRandomizedOutcome clamps to
    /// this range.
    /// </summary>
    [SerializeField] private Vector2 m_goldOutcomeRange = new Vector2(1, 1);

    private GameObject chickenScene;

    /// <summary>
    /// Stops a second scene from being created while one exists; it is set on spawn and cleared on
    /// a hit.
    /// </summary>
    private bool m_chickenSpawned;

    private void Start()
    {
        SpawnChickenIfNeeded();
    }

    private void Update()
    {
        // Zero means "no click", so a click at exactly screen point (0,0) is ignored.
        Vector2 tShootPoint = Vector2.zero;
        
        if(Input.GetMouseButtonDown(0))
            tShootPoint = Input.mousePosition;
        
        if(tShootPoint != Vector2.zero)
            CheckChicken(tShootPoint, DeathChickenEffect_Silver, DeathChickenEffect_Gold);

        // Checked every frame, so the chicken appears on the first frame after the period ends.
        SpawnChickenIfNeeded();
    }

    private void SpawnChickenIfNeeded()
    {
        if (!m_chickenSpawned)
        {
            // Example: a death recorded at time T with the default period spawns on the first
            // frame at or after T + 7200 s. Both sides use UTC, so the device's time zone does not
            // shift the timer.
            if (DateTime.UtcNow >= GlobalDataKeeper.runtime.selectedProfile.LastChickenDeathDate.AddSeconds(m_shickenSpawnPeriod))
            {
                chickenScene = Instantiate(ChickenScenePrefab);
                m_chickenSpawned = true;   
            }
        }
    }

    private void CheckChicken(Vector2 touchPoint, params GameObject[] effects)
    {
        Ray tRay = Camera.main.ScreenPointToRay(touchPoint);
        // RaycastAll reports every collider along the ray, not only the nearest, so a chicken
        // behind other geometry still counts.
        RaycastHit[] hits = Physics.RaycastAll(tRay);
        foreach (var hit in hits)
        {
            if (hit.transform.gameObject.tag == ChickenTag)
            {
                //Destroy chicken
                Destroy(chickenScene);
                chickenScene = null;
                m_chickenSpawned = false;
                    
                // Keys 0 and 1 stand for silver and gold; the key returned picks the branch below.
                int outcome = RandomExtensions.GetRandomElementWeighted(new Dictionary<int, int>
                {
                    {0, m_silverOutcomeWeight},
                    {1, m_goldOutcomeWeight}
                });

                GameObject currencyEffect;
                int rewardAmount;
                if (outcome == 0)
                {
                    currencyEffect = DeathChickenEffect_Silver;
                    rewardAmount = GetRandomizedOutcome(m_silverOutcomeRange);
                    GlobalDataKeeper.runtime.selectedProfile.silverCount += rewardAmount;
                }
                else
                {
                    currencyEffect = DeathChickenEffect_Gold;
                    rewardAmount = GetRandomizedOutcome(m_goldOutcomeRange);
                    GlobalDataKeeper.runtime.selectedProfile.goldCount += rewardAmount;
                }

                //Effect
                GameObject instantiatedObject =
                        Instantiate(currencyEffect, hit.transform.position, Quaternion.identity) as GameObject;
                    Destroy(instantiatedObject, 2f);

                //UI message
                GameObject message = Instantiate(TextMessageEffect, hit.transform.position, Quaternion.identity) as GameObject;
                // The TextMessageEffect prefab must carry a WorlSpaceTextMessage component, which
                // shows the amount awarded.
                message.GetComponent<WorlSpaceTextMessage>().SetText(rewardAmount.ToString());
                Destroy(message, 2f);
                    
                //Save chicken
                GlobalDataKeeper.runtime.selectedProfile.LastChickenDeathDate = DateTime.UtcNow;
                // The death time is set before saving, so the restarted respawn timer is stored
                // along with the new currency totals.
                GlobalDataKeeper.runtime.SaveSelectedInventory();

                if(GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
                {
                    // Only registered profiles are saved to the cloud; a failure is only logged
                    // and does not undo the local save.
                    IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null,
                                                                                                         delegate(
                                                                                                             string
                                                                                                                 error)
                                                                                                         {
                                                                                                             Debug
                                                                                                                 .LogError
                                                                                                                 ("Failed to save user progress in cloud. Reason: " +
                                                                                                                  error);
                                                                                                         });
                }
                // These run after saving, so the stats panel and listeners read the updated
                // counts.
                UIProfileStatsController.runtime.UpdateStats();
                AudioControllerWrapper.runtime.PlaySound("ChickenKilled");
                IWService<AnalyticsService, IAnalyticsManager>.Instance.Manager.LogEvent("ChickenKilled");
                EventChickenKilled.SafeInvoke();
            }
        }
    }

    private int GetRandomizedOutcome(Vector2 range)
    {
        float gaussianNumber = RandomExtensions.Gaussian(range.x, range.y / 3.5f);
        // A draw below the minimum is mirrored about it rather than clamped. Example with the
        // silver range (30, 300): a draw of 10 becomes 30 + 30 - 10 = 50.
        if (gaussianNumber < range.x)
        {
            gaussianNumber = (range.x + range.x) - gaussianNumber;
        }

        // Rounding and then clamping keeps the result within [x, y]: 412.6 rounds to 413 and
        // clamps to 300, and 74.4 gives 74.
        return (int) Mathf.Clamp(Mathf.Round(gaussianNumber), range.x, range.y);
    }
}
