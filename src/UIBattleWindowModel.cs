/*
 * Shared state for the battle window: the session and fight controller that the controller finds,
 * plus callbacks that the view sets and the controller invokes.
 */
using System;

public class UIBattleWindowModel : IWWindowModel
{
    public Action<INetworkSessionState> OnNetworkSessionStateUpdated { get; set; }    
    public Action OnNetworkSessionStateChanged { get; set; }    
    public NetworkSession ActiveNetworkSession { get; set; }    
    public FightController CurrentFightController { get; set; } 
    public Action<UnitController> OnUpdateUnitHealth { get; set; }   
    public Action OnUpdateUnitsIdsEvent { get; set; }
}
