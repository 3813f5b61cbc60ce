using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An ability: the button sequence that triggers it and the animation sets it may play.
/// </summary>
public class Ability
{
    public string id;
    public List<AbilityButton> abilityButtons = new List<AbilityButton>();
    public List<int> animSets = new List<int>();

    public AnimationSet RandomIdleSet
    {
        get
        {
            List<AnimationSet> sets = GlobalDataKeeper.runtime.animSet.Where(a => animSets.Contains(a.id)).ToList();
            return sets.Count == 0 ? null : sets[UnityEngine.Random.Range(0, sets.Count)];
        }
    }
}
