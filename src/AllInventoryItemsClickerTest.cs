/*
 * Drives the inventory UI through every pack, shield and sword combination the profile owns, like
 * an odometer: swords cycle fastest, a full sword lap advances the shield, and a full shield lap
 * advances the pack. StartTest subscribes to the item-selected and character-loaded events. Each
 * character load then picks the next button clicks from the last selected item and schedules them
 * through CoroutineRunner delays. The items worn at start mark where each lap wraps, and the test
 * ends when the pack lap wraps.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
#endregion

public class AllInventoryItemsClickerTest : MonoBehaviour
{
    /// <summary>
    /// Seconds waited before each scheduled click so the UI can settle; a wear, switch-category,
    /// next-item step chains three of these, 0.75 s in all.
    /// </summary>
    private const float SwitchingDelay = 0.25f;
    #region Inspector tuners

#pragma warning disable 649 // [UnityEngine.SerializeField]
    [SerializeField] private UIInventoryController m_inventoryController;
    [SerializeField] private Animator m_inventoryPanelAnimator;

    [SerializeField] private GameObject m_startTestButton;
    [SerializeField] private GameObject m_stopTestButton;

    [SerializeField] private GameObject m_infoLabelDummy;
    [SerializeField] private Text m_infoLabel;
#pragma warning restore 649 // Restore "Field 'variable' is never assigned to, and will always have its default value 'value'" warning

    #endregion

    #region Private fields

    private bool m_testActive;
    /// <summary>
    /// Set just before a category switch; the next character-loaded event is swallowed and clears
    /// it, so only loads after later clicks reach the lap logic.
    /// </summary>
    bool m_switchingLoopItem;
    private int m_combinationsTested;
    /// <summary>
    /// Product of the visible bought pack, shield and sword counts; holds Int32.MinValue until the
    /// first test computes it.
    /// </summary>
    private int m_targetCombinationsCount = Int32.MinValue;

    /// <summary>
    /// Items worn when the test started; when the selection comes back to one of them, that item's
    /// lap is complete.
    /// </summary>
    private BaseItem m_firstPackItem;
    private BaseItem m_firstShieldItem;
    private BaseItem m_firstSwordItem;

    private BaseItem m_lastSelectedItem;

    #endregion

    #region Unity events

    void Update()
    {
        // The panel counts as shown only when its animator is not in the "ShopPanel Back" state
        // and its object is active in the hierarchy.
        var isShopPanelActive = !m_inventoryPanelAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShopPanel Back") && m_inventoryPanelAnimator.gameObject.activeInHierarchy;
        m_startTestButton.SetActive(isShopPanelActive && !m_testActive);
        m_stopTestButton.SetActive(isShopPanelActive && m_testActive);
        // The info label appears once a test has recorded its start items and stays after the test
        // ends, so the final message remains readable.
        m_infoLabelDummy.SetActive(isShopPanelActive && m_firstPackItem != null);

        // Hiding the panel aborts a running test; the handlers are unsubscribed, so later
        // character loads no longer schedule clicks.
        if (m_testActive && !isShopPanelActive)
        {
            StopTest();
        }
    }

    #endregion

    #region Inspector events

    public void OnStartTestButtonClick()
    {
        StartTest();
    }

    public void OnStopTestButtonClick()
    {
        if (m_testActive)
        {
            m_infoLabel.text = "Test has been stopped manually, total combinations tested: " +
                m_combinationsTested + ", target combinations = " + m_targetCombinationsCount;

            StopTest();
        }
    }

    #endregion

    #region Private methods - Test methods

    private void StartTest()
    {
        if (m_testActive) return;

        PlayerEditor.runtime.characterPrefab.EventCharacterLoaded += OnProfileCharacterLoaded;
        m_inventoryController.EventItemSelected += OnInventoryItemSelected;

        m_combinationsTested = 0;
        CalculateTotalCombinationsCount();
        FillStartItems();

        m_infoLabel.text = GetCurrentInfoText();

        // Flag first so the load that follows the swords category click is ignored; the delayed
        // next-item click then counts as the first combination.
        m_switchingLoopItem = true;
        m_inventoryController.OnSwordsCategoryButtonClick();
        CoroutineRunner.Instance.ExecuteAfterDelay(() =>
        {
            m_combinationsTested++;
            m_inventoryController.OnNextItemButtonClick();
        }, SwitchingDelay);

        m_testActive = true;
        Debug.LogError("Test started");
    }

    private void StopTest()
    {
        if (!m_testActive) return;

        m_inventoryController.EventItemSelected -= OnInventoryItemSelected;
        PlayerEditor.runtime.characterPrefab.EventCharacterLoaded -= OnProfileCharacterLoaded;

        m_testActive = false;
        Debug.LogError("Test stopped");
    }

    private void FillStartItems()
    {
        // If several worn items share a type, the last one listed wins; other item types are
        // ignored.
        foreach (BaseItem item in GlobalDataKeeper.runtime.selectedProfile.itemsWeared)
        {
            switch (item.ItemType)
            {
                case ItemType.Pack:
                    m_firstPackItem = item;
                    break;

                case ItemType.Shield:
                    m_firstShieldItem = item;
                    break;

                case ItemType.Sword:
                    m_firstSwordItem = item;
                    break;
            }
        }
    }

    private void CalculateTotalCombinationsCount()
    {
        Dictionary<InventoryCategory, List<BaseItem>> itemLists = new Dictionary<InventoryCategory, List<BaseItem>>();
        itemLists.Add(InventoryCategory.Packs, new List<BaseItem>());
        itemLists.Add(InventoryCategory.Swords, new List<BaseItem>());
        itemLists.Add(InventoryCategory.Shields, new List<BaseItem>());

        foreach (BaseItem item in GlobalDataKeeper.runtime.selectedProfile.itemsBought)
        {
            // Hidden items are left out, e.g. 2 packs, 2 shields and 3 visible swords give a
            // target of 12.
            if (item.isHidden) continue;

            switch (item.ItemType)
            {
                case ItemType.Pack:
                    itemLists[InventoryCategory.Packs].Add(item);
                    break;

                case ItemType.Sword:
                    itemLists[InventoryCategory.Swords].Add(item);
                    break;

                case ItemType.Shield:
                    itemLists[InventoryCategory.Shields].Add(item);
                    break;
            }
        }

        m_targetCombinationsCount = itemLists[InventoryCategory.Packs].Count * itemLists[InventoryCategory.Shields].Count * itemLists[InventoryCategory.Swords].Count;
    }

    #endregion

    #region Private methods - Event Handlers

    private string GetCurrentInfoText()
    {
        StringBuilder sb = new StringBuilder();
        Dictionary<ItemType, BaseItem> items = new Dictionary<ItemType, BaseItem>(3);

        foreach (BaseItem item in PlayerEditor.runtime.selectedCopy.itemsWeared)
        {
            if (item.ItemType == ItemType.Pack || item.ItemType == ItemType.Shield || item.ItemType == ItemType.Sword)
            {
                items.Add(item.ItemType, item);
            }
        }

        // Needs exactly one worn pack, shield and sword in the edited copy: a missing type makes
        // the indexer throw, as does a second item of one type at Add. The percentage is tested
        // over target, e.g. 6 of 12 prints 50%.
        sb.Append("Current items: '").Append(items[ItemType.Pack].id).Append("', '")
                   .Append(items[ItemType.Shield].id).Append("', '")
                   .Append(items[ItemType.Sword].id).Append("';")
                   .Append(Environment.NewLine).Append("\ncombinations tested: ").Append(m_combinationsTested)
                   .Append(", target combinations: ").Append(m_targetCombinationsCount)
                   .Append(" (").Append(((float)m_combinationsTested / m_targetCombinationsCount * 100f).ToString("F0")).Append("%)");

        return sb.ToString();
    }

    private void OnProfileCharacterLoaded(CharacterLoader profileLoader)
    {
        // Swallows one load after each category switch and clears the flag.
        if (m_switchingLoopItem)
        {
            m_switchingLoopItem = false;
            return;
        }

        m_infoLabel.text = GetCurrentInfoText();

        // The sword list has wrapped to the starting sword: open shields and click next; that
        // selection then lands in the pack/shield branch, which wears the new shield.
        if (m_lastSelectedItem == m_firstSwordItem)
        {
            Debug.LogError("All swords looped, selecting next shield");

            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                m_switchingLoopItem = true;
                m_inventoryController.OnShieldsCategoryButtonClick();
                CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                {
                    m_inventoryController.OnNextItemButtonClick();
                }, SwitchingDelay);
            }, SwitchingDelay);
        }
        else if (m_lastSelectedItem == m_firstShieldItem)
        {
            // The shield list has wrapped: re-wear the starting shield, then switch to the sets
            // category and click next; reaching the starting pack there ends the test.
            Debug.LogError("All shields looped, selecting next body");

            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                m_inventoryController.OnWearButtonClick();
                CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                {
                    m_switchingLoopItem = true;
                    m_inventoryController.OnSetsCategoryButtonClick();
                    CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                    {
                        m_inventoryController.OnNextItemButtonClick();
                    }, SwitchingDelay);
                }, SwitchingDelay);
            }, SwitchingDelay);
        }
        else if (m_lastSelectedItem == m_firstPackItem)
        {
            // The pack list has wrapped to the starting pack, so every pack has had its full
            // shield and sword laps.
            Debug.LogError("All packs looped, stopping test");

            m_infoLabel.text = "Test has been finished successfully, total combinations tested: " +
                m_combinationsTested + ", target combinations = " + m_targetCombinationsCount;

            StopTest();
        }
        else if (m_lastSelectedItem.ItemType == ItemType.Pack || m_lastSelectedItem.ItemType == ItemType.Shield)
        {
            // A new pack or shield was selected: wear it so it stays on while swords cycle, then
            // reopen swords and count the first combination with the next sword.
            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                m_inventoryController.OnWearButtonClick();
                CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                {
                    m_switchingLoopItem = true;
                    m_inventoryController.OnSwordsCategoryButtonClick();
                    CoroutineRunner.Instance.ExecuteAfterDelay(() =>
                    {
                        m_combinationsTested++;
                        m_inventoryController.OnNextItemButtonClick();
                    }, SwitchingDelay);
                }, SwitchingDelay);
            }, SwitchingDelay);
        }
        else
        {
            // Another sword within the lap: count one combination and click next.
            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                m_combinationsTested++;
                m_inventoryController.OnNextItemButtonClick();
            }, SwitchingDelay);
        }
    }

    private void OnInventoryItemSelected(BaseItem item)
    {
        m_lastSelectedItem = item;
    }

    #endregion
}
