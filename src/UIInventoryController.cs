using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The inventory panel: shows one category of the owned items at a time, tries the selected item on the
/// player editor's character and wears it on the profile.
/// </summary>
public class UIInventoryController : MonoBehaviour
{
    public event Action<BaseItem> EventItemSelected;

    private List<BaseItem> m_items = new List<BaseItem>();
    private int m_selectedIndex;

    void OnEnable()
    {
        // The character is dressed in a copy of the profile while the panel is open.
        PlayerEditor.runtime.selectedCopy = GlobalDataKeeper.runtime.selectedProfile.Copy();
        ShowCategory(InventoryCategory.Packs);
    }

    public void OnSetsCategoryButtonClick()
    {
        ShowCategory(InventoryCategory.Packs);
    }

    public void OnSwordsCategoryButtonClick()
    {
        ShowCategory(InventoryCategory.Swords);
    }

    public void OnShieldsCategoryButtonClick()
    {
        ShowCategory(InventoryCategory.Shields);
    }

    public void OnNextItemButtonClick()
    {
        if (m_items.Count == 0) return;

        m_selectedIndex = (m_selectedIndex + 1) % m_items.Count;
        BaseItem item = m_items[m_selectedIndex];
        PutOn(PlayerEditor.runtime.selectedCopy.itemsWeared, item);
        if (EventItemSelected != null)
        {
            EventItemSelected(item);
        }
        PlayerEditor.runtime.characterPrefab.LoadCharacter();
    }

    public void OnWearButtonClick()
    {
        if (m_items.Count == 0) return;

        PutOn(GlobalDataKeeper.runtime.selectedProfile.itemsWeared, m_items[m_selectedIndex]);
        GlobalDataKeeper.runtime.SaveSelectedInventory();
    }

    // Lists the owned, shown items of the category, starting at the one the profile wears.
    private void ShowCategory(InventoryCategory category)
    {
        ItemType type = category == InventoryCategory.Packs ? ItemType.Pack : category == InventoryCategory.Swords ? ItemType.Sword : ItemType.Shield;
        m_items = GlobalDataKeeper.runtime.selectedProfile.itemsBought.Where(i => !i.isHidden && i.ItemType == type).ToList();
        m_selectedIndex = Math.Max(0, m_items.IndexOf(GlobalDataKeeper.runtime.selectedProfile.itemsWeared.FirstOrDefault(i => i.ItemType == type)));
        PlayerEditor.runtime.characterPrefab.LoadCharacter();
    }

    // Replaces the worn item of the same type.
    private static void PutOn(List<BaseItem> itemsWeared, BaseItem item)
    {
        itemsWeared.RemoveAll(i => i.ItemType == item.ItemType);
        itemsWeared.Add(item);
    }
}
