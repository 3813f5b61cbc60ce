/*
 * Shows a store of silver or gold packs that are bought with real money. Setting PriceType to
 * Silver or Gold rebuilds the pack list from the non-hidden money items in the game data. Each
 * pack is then written into the inspector slot at the same index, and that slot's price comes from
 * the IAP product with the matching index. A buy click starts that IAP purchase; on success it
 * adds the pack amount to the profile, refreshes the stats bar and saves. The pack list exists
 * only after PriceType has been set at least once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class UIMoneyShopPanel : UIPanelBase 
{
    [SerializeField]
    private GameObject m_silverRewardedVideoIconDummy = null;
    [SerializeField]
    private GameObject m_goldRewardedVideoIconDummy = null;
    [SerializeField]
    private List<MoneyShopElement> m_elements = null;

    /// <summary>
    /// Starts as Real, so the first assignment of Silver or Gold always differs from it and
    /// triggers the initial fill.
    /// </summary>
    private PriceType m_priceType = PriceType.Real;
    private List<BaseItem> m_moneyItemsList = null;

    public PriceType PriceType
    {
        set
        {
            // Only Silver and Gold have packs, so any other value, including Real, throws.
            if (value != PriceType.Silver && value != PriceType.Gold)
            {
                throw new Exception("Unknown price type for UIMoneyShopPanel: " + value);
            }
            // Assigning the current type again does nothing, so the list and the rewarded-video
            // icons are not rebuilt.
            if (m_priceType != value)
            {
                m_priceType = value;
                FillItemsList();
                m_silverRewardedVideoIconDummy.SetActive(m_priceType == PriceType.Silver);
                m_goldRewardedVideoIconDummy.SetActive(m_priceType == PriceType.Gold);
            }
        }
        get
        {
            return m_priceType;
        }
    }

    protected override void OnEnable()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            // While the panel is enabled, the enclosing canvas is raised by two so the shop draws
            // above canvases with a lower order. OnDisable subtracts the same amount, so an enable
            // and disable pair leaves the order unchanged.
            canvas.sortingOrder += 2;
        }
    }

    protected override void OnDisable()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvas.sortingOrder -= 2;
        }
    }

    public override void Show()
    {
        // Defers the base Show through CoroutineRunner instead of showing the panel at once.
        CoroutineRunner.Instance.ExecuteAfterDelay(() => base.Show());
    }

    private void FillItemsList()
    {
        m_moneyItemsList = new List<BaseItem>();

        foreach (var item in GlobalDataKeeper.runtime.items)
        {
            if (item.isHidden) 
            {
                continue;
            }

            if(item.ItemType == ItemType.Money)
            {
                if ((this.PriceType == PriceType.Silver && item.isSilver)
                  || (this.PriceType == PriceType.Gold && item.isGold))
                {
                    m_moneyItemsList.Add(item);
                }
            }

            // Sorts non-gold items before gold ones, then by ascending amount. Because each list
            // holds one currency, this is plain amount order: 500, 100, 1000 becomes 100, 500,
            // 1000. The sort runs after every item, and the order left when the loop ends is the
            // same as a single sort would give.
            m_moneyItemsList.Sort((x, y) => 
            {
                var itemTypeOrder = x.isGold.CompareTo(y.isGold);

                return (itemTypeOrder == 0) ? x.currAmount.CompareTo(y.currAmount) : itemTypeOrder;
            });
        }

        UpdateButtonsInfo();
    }

    private void UpdateButtonsInfo()
    {
        // Packs and UI slots are paired by index, so their counts must match exactly or the panel
        // throws.
        if (m_elements.Count != m_moneyItemsList.Count)
        {
            throw new Exception("Invalid money shop elements count. DB count = " + m_moneyItemsList.Count +
                                ", UI elements count = " + m_elements.Count);
        }

        for (int i = 0; i < m_moneyItemsList.Count; i++)
        {
            BaseItem item = m_moneyItemsList[i];
            MoneyShopElement element = m_elements[i];

            element.Icon.sprite = Resources.Load<Sprite>("gui/Shop/MoneyIcons/GUI_" + item.itemName);
            element.AmountLabel.text = StringUtils.GetConvertedPriceString(item.currAmount);

            // A FreePercent of zero in the inspector hides both the bonus badge and the pre-bonus
            // amount.
            bool hasInitialAmount = element.FreePercent != 0f;
            element.FreePercentDummy.SetActive(hasInitialAmount);
            element.InitialAmountLabel.gameObject.SetActive(hasInitialAmount);

            if (hasInitialAmount)
            {
                // Works back to the amount before the bonus: 1200 with a FreePercent of 20 gives
                // 1200 / 1.2 = 1000.
                element.InitialAmountLabel.text = StringUtils.GetConvertedPriceString((int)Mathf.Round(item.currAmount / (1f + element.FreePercent / 100f)));
                element.FreePercentLabel.text = string.Format("LabelFreePercent".Localize(), element.FreePercent.ToString("F0"));
            }

            // The i-th slot shows the store's localized price string for the IAP product with the
            // same index.
            Product productInfo = IAPManager.Instance.GetProductInfo(GetIAPTypeFromPurchaseIndex(i));
            element.PriceLabel.text = productInfo.metadata.localizedPriceString;
        }
    }

    /// <summary>
    /// One slot of the shop grid, set up in the inspector. FreePercent is the bonus shown for that
    /// slot; it is not a value from the item data.
    /// </summary>
    [Serializable]
    private class MoneyShopElement
    {
        [SerializeField]
        public Image Icon = null;
        [SerializeField]
        public Text AmountLabel = null;
        [SerializeField]
        public Text PriceLabel = null;
        [SerializeField]
        public Text InitialAmountLabel = null;
        [SerializeField]
        public Text FreePercentLabel = null;
        [SerializeField]
        public GameObject FreePercentDummy = null;
        [SerializeField]
        public float FreePercent = 0f;
    }

    public void OnBuyButtonClick(int index)
    {
        // The item is captured before the purchase so that the callback credits the pack that was
        // clicked.
        BaseItem item = m_moneyItemsList[index];

        IWUIManager.Instance.ShowWindow("LoadingWindow");
        IAPManager.Instance.BuyIAP(GetIAPTypeFromPurchaseIndex(index),
          (PurchaseEventArgs purchaseEventArgs) =>
        {
            IWUIManager.Instance.CloseWindow("LoadingWindow");
            // An item with neither flag set credits nothing.
            if(item.isSilver)
            {
                GlobalDataKeeper.runtime.selectedProfile.silverCount += item.currAmount;
            }
            else if(item.isGold)
            {
                GlobalDataKeeper.runtime.selectedProfile.goldCount += item.currAmount;
            }
            UIProfileStatsController.runtime.UpdateStats();
            GlobalDataKeeper.runtime.SaveSelectedInventory();

            // Only registered profiles also save to the cloud. A failure there is only logged, and
            // the local save still stands.
            if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
            {
                IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null, 
                  (string error) =>
                {
                    Debug.LogError("Failed to save user progress in cloud. Reason: " + error);
                });
            }
        },
          (PurchaseFailureReason purchaseFailReason) =>
        {
            IWUIManager.Instance.CloseWindow("LoadingWindow");
            UIModalMessage.Show("InAppPurchaseFailed");
        });

        // Plays at click time, before the purchase result arrives.
        AudioControllerWrapper.runtime.PlaySound("UIShopOnBuyButtonClick");
    }

    private IAPManager.IAPType GetIAPTypeFromPurchaseIndex(int index)
    {
        // Builds the enum member name from the currency name and the one-based index in two
        // digits, so Silver with index 0 parses Silver01. Enum.Parse throws when no member has
        // that name.
        return (IAPManager.IAPType)Enum.Parse(typeof(IAPManager.IAPType), m_priceType.ToString() + (index + 1).ToString("D2"));
    }

    public void OnGetFreeMoneyButtonClick()
    {
        AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
        AdsManager.Instance.TryShowRewardedVideoForMoneyReward(this.PriceType);
    }

    public void OnCloseButtonClick()
    {
        UIController.runtime.HideMoneyShopPanel();
        AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
    }
}
