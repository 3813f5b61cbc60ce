/// <summary>
/// Holds the special offers; the starter kit offer is made on first use.
/// </summary>
public class SpecialOfferController : SingletonGameObject<SpecialOfferController>
{
    private StarterKitSpecialOffer m_starterKitSpecialOffer;

    public StarterKitSpecialOffer StarterKitSpecialOffer
    {
        get
        {
            if (m_starterKitSpecialOffer == null)
                m_starterKitSpecialOffer = new StarterKitSpecialOffer();
            return m_starterKitSpecialOffer;
        }
    }
}
