/// <summary>
/// The network session's hold on the fight: the player's unit, known by the player's network client id.
/// </summary>
public class GamePlayerAdapter
{
    private readonly NetworkSession networkSession;

    public GamePlayerAdapter(NetworkSession networkSession)
    {
        this.networkSession = networkSession;
    }

    public int PlayerUnitId => networkSession.NetworkManager.ClientId;

    public void SetHealthForUnit(int unitId, int health)
    {
        FightController.instance.PlayerUnit.Health = health;
    }

    public void StopSession()
    {
        FightController.instance.StopSession();
    }
}
