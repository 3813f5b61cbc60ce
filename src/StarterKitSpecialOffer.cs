using System;

/// <summary>
/// The starter kit offer: open for OfferDuration from when it was first made, ended by buying it.
/// The start date and the purchase are kept by PersistentDataManager between runs.
/// </summary>
public class StarterKitSpecialOffer
{
    private const string StartDateKey = "specialOffer_StarterKitStartDate";
    private const string BoughtKey = "specialOffer_StarterKitBought";
    private static readonly TimeSpan OfferDuration = TimeSpan.FromHours(48);

    private readonly DateTime m_startDate;

    public StarterKitSpecialOffer()
    {
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(StartDateKey, out m_startDate))
        {
            m_startDate = DateTime.UtcNow;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(StartDateKey, m_startDate);
        }
    }

    /// <summary>
    /// Zero once the offer has run out or has been bought.
    /// </summary>
    public TimeSpan OfferTimeLeft
    {
        get
        {
            bool bought;
            if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(BoughtKey, out bought) && bought)
                return TimeSpan.Zero;

            TimeSpan timeLeft = m_startDate.Add(OfferDuration) - DateTime.UtcNow;
            return timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
        }
    }

    public void BuyOffer()
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(BoughtKey, true);
    }
}
