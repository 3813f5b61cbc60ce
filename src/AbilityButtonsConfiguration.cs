/*
 * Turns a list of ability ids into the profile fighter's Ability objects, then finds the ability
 * whose button sequence matches the one entered. Init builds m_abilities, so it must run before
 * GetAbilityWithSpecifiedButtons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AbilityButtonsConfiguration
{
    private List<string> m_abilitiesIDs;

    private List<Ability> m_abilities;

    public AbilityButtonsConfiguration()
    { }
	
	public AbilityButtonsConfiguration(List<string> abilitiesIDs)
	{
	    m_abilitiesIDs = abilitiesIDs;
	}

	public void Init()
	{
        // In a PvP session that is not against a bot, fighter1 becomes the profile fighter before
        // the lookup, so the ids below are resolved against that fighter's ability items.
        if (GameplayController.runtime.IsPvPAndNotBotSession)
        {
            GameplayController.runtime.fighters.profileFighter = (ProfileFighter)GameplayController.runtime.fighters.fighter1;
        }

        m_abilities = new List<Ability>();

	    foreach (var abilityID in m_abilitiesIDs)
	    {
            // Takes the first item with a matching id. An id with no item is logged and skipped,
            // so m_abilities can end up shorter than the id list.
            BaseItem abilityItem = GameplayController.runtime.fighters.profileFighter.abilityItems.FirstOrDefault(i => i.id == abilityID);

            if (abilityItem == null)
            {
                Debug.LogError("Ability item has not been found for id = " + abilityID);
                continue;
            }

            m_abilities.Add(abilityItem.ability);
	    }
	}

    /// <summary>
    /// Returns the first ability whose buttons equal the given list in count and order. For example
    /// [X, Y] matches an ability with exactly [X, Y], but not [Y, X] or [X, Y, Z]. Returns null
    /// when nothing matches.
    /// </summary>
    public Ability GetAbilityWithSpecifiedButtons(List<AbilityButton> buttons)
    {
        foreach (var ability in m_abilities)
        {
            if (ability.abilityButtons.Count != buttons.Count)
                continue;

            bool buttonsEqual = true;
            for (int i = 0; i < ability.abilityButtons.Count; i++)
            {
                AbilityButton abilityButton = ability.abilityButtons[i];

                if (abilityButton != buttons[i])
                {
                    buttonsEqual = false;
                    break;
                }
            }

            if (buttonsEqual)
            {
                return ability;
            }
        }

        return null;
    }
}
