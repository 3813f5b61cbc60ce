/// <summary>
/// Numbers the game computes from the player's profile.
/// </summary>
public static class GamePlayMath
{
    public static float GetCurrentSelectedPlayerEquipmentRating()
    {
        return GlobalDataKeeper.runtime.selectedProfile.GetRating();
    }
}
