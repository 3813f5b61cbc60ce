/*
 * Builds a sequence from presses on four ability buttons (or the A/S/D/F keys). When the primary
 * mouse button is released, it looks up the matching ability in the current
 * AbilityButtonsConfiguration, plays it on the profile fighter and starts cooldown timers for the
 * buttons used. InitializeController must run first: it sets the static runtime reference,
 * installs a blank configuration and builds the timer and animator maps that the press and
 * sequence-end paths index into. Init then swaps in a real configuration, and SetButtons resolves
 * its abilities. Block presses skip the sequence and only raise EventButtonPressed. Sequence state
 * is cleared when a sequence ends or the game finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

/// <summary>
/// Controls logic for ability buttons
/// </summary>
public class AbilityButtonsController : MonoBehaviour
{
    public static AbilityButtonsController runtime = null;

    public event Action<AbilityButton> EventButtonPressed;
    
    /// <summary>
    /// Event thown when ability was activated by button sequence
    /// </summary>
    public event Action<Ability> EventAbilityActivated;

    public event Action EventBlockActivated;
    public event Action EventBlockDeactivated;

    public Button abilityA1;
    public Button abilityX;
    public Button abilityY;
    public Button abilityZ;

    public GameObject abilityButtonsPannel;

    public RageTimer RageX;
    public RageTimer RageY;
    public RageTimer RageZ;

    /// <summary>
    /// Cooldown in seconds for each rage-limited button; InitializeController copies these values
    /// into the RageTimer instances. A1 has no entry and so no cooldown.
    /// </summary>
    public static Dictionary<AbilityButton, float> AbilityButtonsCooldowns = new Dictionary<AbilityButton, float>()
    {
        {AbilityButton.X, 13f},
        {AbilityButton.Y, 14f},
        {AbilityButton.Z, 15f}
    };

    /// <summary>
    /// Buttons animators
    /// </summary>
    private Dictionary<AbilityButton, Animator> m_buttonsAnimators;

    AbilityButtonsConfiguration current;

    /// <summary>
    /// Current ability buttons sequence
    /// </summary>
    private readonly List<AbilityButton> m_buttonsSequence = new List<AbilityButton>();

    /// <summary>
    /// Is sequence entering?
    /// </summary>
    private bool m_buttonSequenceStarted;

    /// <summary>
    /// When set, a sequence fires only if it resolves to the same ability as this button list (see
    /// OnButtonSequenceEnd). When null, there is no restriction.
    /// </summary>
    private List<AbilityButton> m_onlyAllowedAbilityButtons;

    private Dictionary<AbilityButton, RageTimer> m_rageTimers;

    private bool m_needToResetButtonsAnimationsState;

    /// <summary>
    /// Seconds left before every button animator is forced back to Normal after a sequence ends.
    /// Update counts it down only while m_needToResetButtonsAnimationsState is set.
    /// </summary>
    private float m_buttonsAnimationStateResetTimer = float.MinValue;

    private void OnEnable()
    {
        GameplayController.runtime.EventGameFinished += OnGameFinished;
    }

    private void OnDisable()
    {
        GameplayController.runtime.EventGameFinished -= OnGameFinished;
    }

    public void InitializeController()
    {
        runtime = this;

        // The default configuration has no ability list until SetButtons runs on a configuration
        // created with ids.
        InitDefaultConfiguration();

        // These maps cover only X, Y and Z (timers) and A1, X, Y and Z (animators). Lookups
        // elsewhere assume the button is one of these keys.
        m_rageTimers = new Dictionary<AbilityButton, RageTimer>();
        m_rageTimers.Add(AbilityButton.X, RageX);
        m_rageTimers.Add(AbilityButton.Y, RageY);
        m_rageTimers.Add(AbilityButton.Z, RageZ);
        
        m_buttonsAnimators = new Dictionary<AbilityButton, Animator>();
        m_buttonsAnimators.Add(AbilityButton.A1, abilityA1.animator);
        m_buttonsAnimators.Add(AbilityButton.X, abilityX.animator);
        m_buttonsAnimators.Add(AbilityButton.Y, abilityY.animator);
        m_buttonsAnimators.Add(AbilityButton.Z, abilityZ.animator);

        foreach (var buttonsAnimatorPair in m_buttonsAnimators)
        {
            buttonsAnimatorPair.Value.SetTrigger("Normal");
        }

        RageX.CooldownTime = AbilityButtonsCooldowns[AbilityButton.X];
        RageY.CooldownTime = AbilityButtonsCooldowns[AbilityButton.Y];
        RageZ.CooldownTime = AbilityButtonsCooldowns[AbilityButton.Z];
    }

    public void InitDefaultConfiguration()
    {
        current = new AbilityButtonsConfiguration();
    }

    public void Init(AbilityButtonsConfiguration configuration)
    {
        current = configuration;
    }

    public void SetButtons()
    {
        // Gestures are switched off, then the current configuration resolves its abilities. Call
        // this after Init so sequence matching has a list to search.
        GlobalDataKeeper.runtime.useGestures = false;
        current.Init();
    }

    // UI
    public void AbilityA1()
    {
        OnButtonPressed(AbilityButton.A1);
    }

    public void AbilityX()
    {
        OnButtonPressed(AbilityButton.X);
    }

    public void AbilityY()
    {
        OnButtonPressed(AbilityButton.Y);
    }

    public void AbilityZ()
    {
        OnButtonPressed(AbilityButton.Z);
    }

    public void Block()
    {
        // Block is never added to the sequence and triggers no animation here.
        EventButtonPressed.SafeInvoke(AbilityButton.Block);
    }

    /// <summary>
    /// Swiping onto a button only counts once a press has started a sequence. buttonIndex is cast
    /// straight to AbilityButton, so the values wired in the inspector must match the enum; Block
    /// has no animator and never joins a sequence.
    /// </summary>
    public void OnButtonPointerEnter(int buttonIndex)
    {
        // Swiping onto a button during a sequence adds it, so a drag across X then Y yields [X,
        // Y]. Index values absent from the animator map are ignored.
        if (m_buttonSequenceStarted && m_buttonsAnimators.ContainsKey((AbilityButton)buttonIndex))
        {
            AbilityButton button = (AbilityButton)buttonIndex;
            m_buttonsAnimators[button].SetTrigger("Pressed");
            AddButtonToSequence(button);    
        }
    }

    /// <summary>
    /// Common method for ability buttons
    /// </summary>
    /// <param name="button"></param>
    public void OnButtonPressed(AbilityButton button)
    {
        // A new press during a running sequence discards it and starts over from this button.
        if (m_buttonSequenceStarted)
        {
            m_buttonsSequence.Clear();
        }

        m_buttonSequenceStarted = true;

        AddButtonToSequence(button);
        m_buttonsAnimators[button].SetTrigger("Pressed");

        EventButtonPressed.SafeInvoke(button);
    }

    /// <summary>
    /// Add button to sequence
    /// </summary>
    /// <param name="button"></param>
    private void AddButtonToSequence(AbilityButton button)
    {
        // Consecutive repeats collapse into one entry: X, X, Y gives [X, Y], while X, Y, X stays
        // [X, Y, X].
        if ((m_buttonsSequence.Count == 0) || (m_buttonsSequence[m_buttonsSequence.Count - 1] != button))
        {
            m_buttonsSequence.Add(button);
        }
    }

    /// <summary>
    /// End of button press sequence
    /// </summary>
    private void OnButtonSequenceEnd()
    {
        // All buttons return to Normal before matching, whether or not an ability fires.
        foreach (var buttonsAnimatorPair in m_buttonsAnimators)
        {
            buttonsAnimatorPair.Value.SetTrigger("Normal");
        }

        // If any rage button in the sequence is still cooling down, the whole sequence is dropped
        // and no ability is looked up.
        if (IsSequenceOnCooldown())
        {
            m_buttonsSequence.Clear();
            m_buttonSequenceStarted = false;
            return;
        }

        Ability ability = current.GetAbilityWithSpecifiedButtons(m_buttonsSequence);
        
        // With an allowed list set, the matched ability must also be the one the allowed list
        // resolves to. For example, allowed [Y] lets only the ability bound to [Y] through.
        if ((ability == null) || (m_onlyAllowedAbilityButtons != null && ability != current.GetAbilityWithSpecifiedButtons(m_onlyAllowedAbilityButtons)))
        {
            m_buttonsSequence.Clear();
            m_buttonSequenceStarted = false;
            return;
        }

        AnimationSet animSet = ability.RandomIdleSet;

        // PlaySet may not switch the fighter's set. Checking GetCurrentSet afterwards makes
        // cooldowns, statistics and EventAbilityActivated happen only when the ability's set
        // actually started.
        GameplayController.runtime.fighters.profileFighter.PlaySet(animSet, false);
        
        if (GameplayController.runtime.fighters.profileFighter.GetCurrentSet() == animSet)
        {
            foreach (AbilityButton button in m_buttonsSequence)
            {
                m_buttonsAnimators[button].SetTrigger("Normal");
                ActivateRageTimer(button);
            }

            StatisticsController.Instance.LogAbilityUsageEvent(ability);
            EventAbilityActivated.SafeInvoke(ability);
        }

        m_buttonSequenceStarted = false;
        m_buttonsSequence.Clear();

        // Schedules a second reset of the animators 0.5 s later, which Update carries out.
        m_needToResetButtonsAnimationsState = true;
        m_buttonsAnimationStateResetTimer = 0.5f;
    }

    private bool IsSequenceOnCooldown()
    {
        foreach (AbilityButton button in m_buttonsSequence)
        {
            // A1 has no rage timer, so it never blocks a sequence.
            if (button == AbilityButton.A1)
            {
                continue;
            }

            RageTimer rageTimer = m_rageTimers[button];

            if (!rageTimer.IsReady)
            {
                return true;
            }
        }

        return false;
    }

    private void ActivateRageTimer(AbilityButton button)
    {
        // Buttons without a case, such as A1, start no timer.
        switch (button)
        {
            case AbilityButton.X:
                RageX.StartCount();
                break;
            case AbilityButton.Y:
                RageY.StartCount();
                break;
            case AbilityButton.Z:
                RageZ.StartCount();
                break;
        }
    }

    /// <summary>
    /// Block player
    /// </summary>
    /// <param name="isOn">Is block on?</param>
    private void AbilityBlock(bool isOn)
    {
        FightTestEditor.runtime.Block(isOn);
    }

    public void BlockBegan()
    {
        AbilityBlock(true);
        EventBlockActivated.SafeInvoke();
    }

    public void BlockEnded()
    {
        AbilityBlock(false);
        EventBlockDeactivated.SafeInvoke();
    }

    public void EndFight()
    {
        abilityButtonsPannel.SetActive(false);
    }

    /// <summary>
    /// Set only allowed ability buttons. For example, only Y. Ability buttons other than allowed will be locked
    /// </summary>
    /// <param name="buttons">Allowed ability buttons</param>
    public void SetOnlyAllowedAbilityButtons(List<AbilityButton> buttons)
    {
        m_onlyAllowedAbilityButtons = buttons;
    }

    private void Update()
    {
        // Keyboard shortcuts, sequence ending and the animator reset all pause outside of
        // fighting.
        if (!GameplayController.runtime.isFighting)
            return;

        if (Input.GetKeyDown(KeyCode.A))
        {
            AbilityA1();
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            AbilityX();
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            AbilityY();
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            AbilityZ();
        }

        // Releasing the primary mouse button ends a sequence, including one begun with a keyboard
        // shortcut.
        if (m_buttonSequenceStarted && Input.GetMouseButtonUp(0))
        {
            OnButtonSequenceEnd();
        }

        // The countdown runs only while no sequence is being entered, so a new press holds it.
        // Once it reaches zero, every animator goes to Normal once.
        if (!m_buttonSequenceStarted && m_needToResetButtonsAnimationsState)
        {
            if (m_buttonsAnimationStateResetTimer <= 0)
            {
                foreach (var buttonsAnimatorPair in m_buttonsAnimators)
                {
                    buttonsAnimatorPair.Value.SetTrigger("Normal");
                }

                m_needToResetButtonsAnimationsState = false;
            }
            else
            {
                m_buttonsAnimationStateResetTimer -= Time.deltaTime;
            }
        }
    }

    private void OnGameFinished()
    {
        // Drops any half-entered sequence so the next game starts clean.
        m_buttonsSequence.Clear();
        m_buttonSequenceStarted = false;
    }
}
