/*
 * Groups the player and enemy LifeBarView instances and drives their shared Animator through
 * triggers for showing, hiding and the pre-fight state. InitView passes each side's maximum
 * health, which must happen before health updates because they divide by that maximum. The per-bar
 * update methods do not touch the bars; they forward to the matching FightTestEditor.runtime
 * handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ImgConst;
using Object = UnityEngine.Object;

public class LifebarsView : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    
    [SerializeField]
    private LifeBarView playerLifeBar;
    [SerializeField]
    private LifeBarView enemyLifeBar;
    
    #region ================[============||  INIT  ||============]================
    public void InitView(float maxPlayerHlth , float maxEnemyHlth)
    {
        playerLifeBar.Init(maxPlayerHlth);
        enemyLifeBar.Init(maxEnemyHlth);
    }
    
    #endregion


    /// <summary>
    /// Exposed so callers can set health on each side directly.
    /// </summary>
    public LifeBarView Player { get { return playerLifeBar; } }
    public LifeBarView Enemy { get { return enemyLifeBar; } }



    #region PUBLIC
    public void EnableLifebars()
    {
        animator.SetTrigger("EnableLifebars");
    }
    public void DisableLifebars()
    {
        animator.SetTrigger("DisableLifebars");
    }
    #endregion


    #region STATES

    public void OnPreFightState()
    {
        animator.SetTrigger("PreFight");
    }

    public void OnUpdateLifeBars()
    {
    }

    /// <summary>
    /// Only forwards to FightTestEditor.runtime; no bar is changed here.
    /// </summary>
    public void OnUpdatePlayerLifeBar()
    {
        FightTestEditor.runtime.OnChangeProfileHealth();
    }

    public void OnUpdateEnemyLifeBar()
    {
        FightTestEditor.runtime.OnChangeEnemyHealth();
    }

    public void OnUpdatePlayerEnergyBar()
    {
        FightTestEditor.runtime.OnChangeProfileEnergy();
    }

    public void OnUpdateEnemyEnergyBar()
    {
        FightTestEditor.runtime.OnChangeEnemyEnergy();
    }

    #endregion
    
    /// <summary>
    /// Sets the name and avatar only; health is set through Player or Enemy.
    /// </summary>
    public void SetPlayerFighterInfo(string name, string facebookAvatarURL, bool isPremiumAccount)
    {
        playerLifeBar.SetFighterInfo(name, facebookAvatarURL, isPremiumAccount);
    }
    
    public void SetEnemyFighterInfo(string name, string facebookAvatarURL, bool isPremiumAccount)
    {
        enemyLifeBar.SetFighterInfo(name, facebookAvatarURL, isPremiumAccount);
    }
}
