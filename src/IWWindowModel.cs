/// <summary>
/// The data a window's controller shares with its view.
/// </summary>
public class IWWindowModel
{
}
