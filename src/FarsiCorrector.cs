using NBidi;

/// <summary>
/// Классы и методы для поддержки арабского языка в unity3d
/// </summary>
public static class FarsiCorrector
{
    /// <summary>
    /// Arabic parameter correction method
    /// </summary>
    /// <param name="input">Input string</param>
    public static string GetCorrectedFarsiString(string input)
    {
        // Converts logical character order to visual order for right-to-left display.
        return NBidi.NBidi.LogicalToVisual(input);
    }
}
