/// <summary>
/// Makes the game's kind of UserProfile.
/// </summary>
public interface IUserProfileFactory
{
    UserProfile GetProfile();
}
