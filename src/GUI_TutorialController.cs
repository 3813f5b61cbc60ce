/*
 * Runs a scripted training fight that teaches the ability buttons one at a time, with an animated
 * finger pointer that moves to each button and demonstrates a press. StartTutorial hides most
 * buttons, sets the rage cooldowns to 1 second, turns off enemy AI, lowers the level coefficient
 * and subscribes to the AbilityButtonsController events. From then on, Update calls
 * switchTutorialStage every frame to move the finger and start press demos. The event handlers
 * check what the player did and advance m_tutorialStage through PrepareNextStage and SetNextStage.
 * Stages 0 to 4 teach single buttons and stages 5 to 7 teach three-button combos. FinishTutorial,
 * which also runs when the game ends early, restores every changed setting and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/*
 * This is the main tutorial class that is responsible for starting tutorial and its flow
 */
public class GUI_TutorialController : MonoBehaviour
{
    [SerializeField]
    private GameObject FingerPrefab;
    [SerializeField]
    private GameObject FingerTrailEffect;
    [SerializeField]
    private RectTransform Block;
    [SerializeField]
    private RectTransform AttackBase;
    [SerializeField]
    private RectTransform AttackKick;
    [SerializeField]
    private RectTransform AttackFast;
    [SerializeField]
    private RectTransform AttackPower;
    [SerializeField]
    private AbilityButtonsController AbilityButtonsController;
    [SerializeField]
    private Animator TutorialAnimator;
    [SerializeField]
    private Text ComplimentText;
    [SerializeField]
    private int m_complementDelayTime = 1000;
    /// <summary>
    /// Seconds the player must keep the block held in stage 1, counted from the press time stored
    /// in m_blockActivationTime.
    /// </summary>
    [SerializeField]
    private float m_timeToActivateBlock = 0.5f;
    /// <summary>
    /// Seconds the finger takes to glide from one combo button to the next in stages 5 to 7.
    /// </summary>
    [SerializeField]
    private float m_comboTransitionTime = 1f;

    /// <summary>
    /// Level coefficient saved by DecreaseKoefLevel so that ResetKoefLevel can write it back.
    /// </summary>
    private float m_initialKoefLevel = float.MinValue;
    private bool m_tutorialActive;


    /// <summary>
    /// Time.time of the last button press in stage 1. float.MinValue means no hold is being timed,
    /// which Update and OnBlockDeactivated detect by testing the sign.
    /// </summary>
    private float m_blockActivationTime = float.MinValue;
    /// <summary>
    /// Time spent so far in the current combo glide; set to 0 whenever a new glide starts.
    /// </summary>
    private float m_currentComboTransitionTime = float.MinValue;

    /// <summary>
    /// Vector3.zero is a marker meaning the next combo glide starts from wherever the finger is
    /// now.
    /// </summary>
    private Vector3 m_currentComboButtonStartPosition = Vector3.zero;

    /// <summary>
    /// Original cooldowns of the kick, fast and power rage timers, in that index order.
    /// </summary>
    private float[] BaseReadyValues;

    /// <summary>
    /// The three buttons of the current combo in press order, and whether the finger has reached
    /// each one yet.
    /// </summary>
    private RectTransform[] PressButtons = new RectTransform[3];
    private bool[] isButtonComplete = new bool[3];

    private RectTransform FingerRect;

    private Color AttackBaseColor;

    /// <summary>
    /// Each flag is true once a press demo has started for that stage's button, so FingerController
    /// does not start a new coroutine every frame.
    /// </summary>
    private bool m_blockFlag = false;
    private bool m_attackBaseFlag = false;
    private bool m_attackKickFlag = false;
    private bool m_attackFastFlag = false;
    private bool m_attackPowerFlag = false;

    /// <summary>
    /// Gates the block demo. FingerController starts it only while this is true.
    /// </summary>
    private bool m_needToStartBlockCoroutine = false;

    /// <summary>
    /// Current step: 0 base, 1 block, 2 kick, 3 fast, 4 power, 5 to 7 combos.
    /// </summary>
    private int m_tutorialStage = 0;
    private int m_comboStage = 0;

    private void Awake()
    {
        GameplayController.runtime.EventGameFinished += OnGameFinished;
    }
    
    /// <summary>
    /// With true, allocates BaseReadyValues, saves each rage timer's cooldown and sets it to 1
    /// second. With false, writes the saved values back. The true call must come first, or
    /// BaseReadyValues is null and the loop throws.
    /// </summary>
    private void SetReadyValues(bool tutorialValues)
    {
        if (tutorialValues)
        {
            BaseReadyValues = new float[3];
        }

        // Index order must match BaseReadyValues so that each cooldown is restored to the timer it
        // came from.
        RageTimer[] rageTimers = new[]
        {
            AttackKick.gameObject.GetComponent<RageTimer>(),
            AttackFast.gameObject.GetComponent<RageTimer>(),
            AttackPower.gameObject.GetComponent<RageTimer>(),
        };

        for (int i = 0; i < BaseReadyValues.Length; i++)
        {
            if (tutorialValues)
            {
                // save start ready values, change to 1s
                BaseReadyValues[i] = rageTimers[i].CooldownTime;
                rageTimers[i].CooldownTime = 1f;
            }
            else
            {
                // set back                
                rageTimers[i].CooldownTime = BaseReadyValues[i];
            }
        }
    }
    
    private void OnDestroy()
    {
        GameplayController.runtime.EventGameFinished -= OnGameFinished;
    }
    
    private void Update()
    {
        switch (m_tutorialStage)
        {
            case 1:
                // Passes once the hold has lasted long enough. For example, a press at 10.0 s with
                // the 0.5 s setting passes from 10.5 s on, unless OnBlockDeactivated has reset the
                // timestamp to float.MinValue first.
                if (m_blockActivationTime > 0 && Time.time - m_blockActivationTime >= m_timeToActivateBlock)
                {
                    // Block is compared with itself, so this always advances the stage and enables
                    // AttackKick after 0.5 s.
                    CheckAbilityButton(AbilityButton.Block, AbilityButton.Block, .5f, "Good!", AttackKick);
                    EnabledButtons(false, Block);
                    m_needToStartBlockCoroutine = false;
                    m_blockActivationTime = float.MinValue;
                    // Makes the enemy play the first animation set whose type is Attack1.
                    GameplayController.runtime.fighters.enemyFighter.PlaySet(
                        GlobalDataKeeper.runtime.animSet.FirstOrDefault(a => a.animType == (int)AnimType.Attack1), false);

                    // Ends the player's block on its own 2 s later.
                    CoroutineRunner.Instance.ExecuteAfterDelay(AbilityButtonsController.BlockEnded, 2f);
                }
                break;
        }

        // FingerRect exists only between StartTutorial and FinishTutorial. A destroyed Unity
        // object compares as false here.
        if (FingerRect)
        {
            switchTutorialStage();
        }
    }

    /// <summary>
    /// Starts the tutorial only on a training level outside PvP and survival mode.
    /// </summary>
    public void StartTutorialIfNeeded()
    {
        if (GameplayController.runtime.currentLevel.isTrainingLevel &&
            !GameplayController.runtime.isPvP &&
            !GameplayController.runtime.IsSurvivalMode)
        {
            StartTutorial();
        }
    }

    private void OnGameFinished()
    {
        if (m_tutorialActive)
        {
            FinishTutorial();
        }
    }

    private void StartTutorial()
    {
        m_tutorialActive = true;
        m_tutorialStage = 0;
        
        TutorialAnimator.SetTrigger("HeaderStart");

        GameObject finger = Instantiate(FingerPrefab);
        FingerRect = finger.GetComponent<RectTransform>();
        FingerRect.SetParent(transform);
        FingerRect.localPosition = Vector3.zero;
        FingerRect.localScale = Vector3.one;
        // Saved before AttackBase is hidden, so that EnabledButtons can restore this colour later.
        AttackBaseColor = AttackBase.gameObject.GetComponent<Image>().color;

        // AttackBase stays usable because stage 0 teaches it.
        EnabledButtons(false, Block, AttackFast, AttackKick, AttackPower);

        SetReadyValues(true);
        DisableEnemyAI();
        DecreaseKoefLevel();

        this.AbilityButtonsController.EventButtonPressed += OnAbilityButtonPressed;
        this.AbilityButtonsController.EventBlockDeactivated += OnBlockDeactivated;
        this.AbilityButtonsController.EventAbilityActivated += OnAbilityActivated;
    }

    /// <summary>
    /// AttackBase comes back at once. The other buttons and the header exit follow after 5 s, and
    /// AI and the coefficient are restored 2 s after that, 7 s in all.
    /// </summary>
    private void FinishTutorial()
    {
        EnabledButtons(true, AttackBase);
        Destroy(FingerRect.gameObject);

        SetReadyValues(false);
        
        // Replaces the allowed-button list set from stage 4 on with null.
        this.AbilityButtonsController.SetOnlyAllowedAbilityButtons(null);

        CoroutineRunner.Instance.ExecuteAfterDelay(() =>
        {
            EnabledButtons(true, AttackBase, AttackFast, AttackKick, AttackPower, Block);
            TutorialAnimator.SetTrigger("HeaderExit");

            CoroutineRunner.Instance.ExecuteAfterDelay(() =>
            {
                EnableEnemyAI();
                ResetKoefLevel();
            }, 2f);

        }, 5f);
        GlobalDataKeeper.runtime.selectedProfile.tutorialPassed = true;

        this.AbilityButtonsController.EventAbilityActivated -= OnAbilityActivated;
        this.AbilityButtonsController.EventBlockDeactivated -= OnBlockDeactivated;
        this.AbilityButtonsController.EventButtonPressed -= OnAbilityButtonPressed;
        m_tutorialActive = false;
    }

    /// <summary>
    /// Sets the target and demo timing for each stage. The block demo uses a 3 s press, which gives
    /// the player a longer hold to copy. Combo stages pass a press time of 0, which selects the
    /// timed glide in FingerController.
    /// </summary>
    private void switchTutorialStage()
    {
        switch (m_tutorialStage)
        {
            case 0:
                m_attackBaseFlag = FingerController(AttackBase, m_attackBaseFlag, AbilityButton.A1, .3f, 2f);
                break;
            case 1:
                m_blockFlag = FingerController(Block, m_blockFlag, AbilityButton.Block, 3f, 2f);
                break;
            case 2:
                m_attackKickFlag = FingerController(AttackKick, m_attackKickFlag, AbilityButton.X, 0.3f, 2f);
                break;
            case 3:
                m_attackFastFlag = FingerController(AttackFast, m_attackFastFlag, AbilityButton.Y, 0.3f, 2f);
                break;
            case 4:
                m_attackPowerFlag = FingerController(AttackPower, m_attackPowerFlag, AbilityButton.Z, .3f, 2f);
                break;
            case 5:
                CheckComboButtons(AbilityButton.A1, AbilityButton.Y, AbilityButton.Z);
                break;
            case 6:
                CheckComboButtons(AbilityButton.A1, AbilityButton.Y, AbilityButton.X);
                break;
            case 7:
                CheckComboButtons(AbilityButton.X, AbilityButton.Y, AbilityButton.Z);
                break;
        }
    }

    /// <summary>
    /// Moves the finger in one of two ways. A nonzero pressTime eases it toward the target each
    /// frame by a factor of deltaTime*4, about 0.067 at 60 fps. A press time of 0 glides it
    /// linearly over m_comboTransitionTime and returns true once the glide is over. Within 1 unit
    /// of the target, it starts PressButtonLoop once, and only if the block demo is armed when the
    /// button is Block. The caller stores the returned flag.
    /// </summary>
    private bool FingerController(RectTransform target, bool pressLoopStarted, AbilityButton abilityButton,
        float pressTime, float waitTime)
    {
        if (pressTime != 0 && FingerRect.gameObject.activeSelf)
        {
            FingerRect.position = Vector3.Lerp(FingerRect.position, target.position, Time.deltaTime * 4f);
        }
        else if (FingerRect.gameObject.activeSelf)
        {
            // Example: with a 1 s transition and 0.02 s frames, elapsed time exceeds 1 after about
            // 51 frames and the method returns true. The next call sees the overrun and restarts
            // the glide from the finger's current position.
            if (m_currentComboButtonStartPosition.Equals(Vector3.zero) || m_currentComboTransitionTime > m_comboTransitionTime)
            {
                m_currentComboButtonStartPosition = FingerRect.position;
                m_currentComboTransitionTime = 0;   
            }

            FingerRect.position = Vector3.Lerp(m_currentComboButtonStartPosition, target.position, m_currentComboTransitionTime / m_comboTransitionTime);
            m_currentComboTransitionTime += Time.deltaTime;

            if (m_currentComboTransitionTime > m_comboTransitionTime)
            {
                return true;
            }
        }
        if (!pressLoopStarted)
        {
            if (abilityButton != AbilityButton.Block || m_needToStartBlockCoroutine)
            {
                if (Vector3.Distance(FingerRect.position, target.position) < 1)
                {
                    pressLoopStarted = true;
                    StartCoroutine(PressButtonLoop(target.gameObject.GetComponent<Animator>(), abilityButton, pressTime, waitTime));
                }
            }            
        }
        return pressLoopStarted;
    }

    /// <summary>
    /// Handles one combo button per call: the first one not yet reached. Once all three are
    /// reached, the flags reset and the finger jumps back to the first button, so the demo repeats
    /// until the player performs the combo.
    /// </summary>
    private void CheckComboButtons(AbilityButton first, AbilityButton second, AbilityButton third)
    {
        if (isButtonComplete[0] && isButtonComplete[1] && isButtonComplete[2])
        {
            isButtonComplete = new bool[3];
            FingerRect.position = PressButtons[0].position;
        }

        for (int i = 0; i < isButtonComplete.Length; i++)
        {
            if (!isButtonComplete[i])
            {
                AbilityButton button = first;
                if (i == 1) button = second;
                if (i == 2) button = third;

                isButtonComplete[i] = FingerController(PressButtons[i], isButtonComplete[i], button, 0, 1);
                break;
            }
        }
    }

    /// <summary>
    /// In stage 1, any button press starts the hold timer. StopAllCoroutines cancels the block
    /// demo, and also every other coroutine on this component, including pending ExecuteAfterDelay
    /// callbacks.
    /// </summary>
    private void OnAbilityButtonPressed(AbilityButton button)
    {
        switch (m_tutorialStage)
        {
            case 1:

                m_blockActivationTime = Time.time;

                StopAllCoroutines();
                m_blockFlag = false;
                m_needToStartBlockCoroutine = false;

                break;
        }
    }

    private void OnBlockDeactivated()
    {
        switch (m_tutorialStage)
        {
            case 1:

                // A release with no running timer, or before the required hold time, resets the
                // button's animation and re-arms the demo 1 s later.
                if (m_blockActivationTime < 0 || Time.time - m_blockActivationTime < m_timeToActivateBlock)
                {
                    Block.gameObject.GetComponent<Animator>().SetTrigger("Normal");

                    m_blockActivationTime = float.MinValue;
                    ExecuteAfterDelay(() => { m_needToStartBlockCoroutine = true; }, 1f);
                }

                break;
        }
    }

    private void OnAbilityActivated(Ability ability)
    {
        switch (m_tutorialStage)
        {
            case 0:

                // Only an activation whose first button is A1 advances the stage.
                CheckAbilityButton(ability.abilityButtons[0], AbilityButton.A1, 0.5f, "Nice!", Block);

                // Arms the block demo for stage 1.
                m_needToStartBlockCoroutine = true;
                m_blockActivationTime = float.MinValue;

                EnabledButtons(false, AttackBase);

                break;

            case 2:
                
                CheckAbilityButton(ability.abilityButtons[0], AbilityButton.X, .5f, "Very good!", AttackFast);
                EnabledButtons(false, AttackKick);
                break;

            case 3:
                
                CheckAbilityButton(ability.abilityButtons[0], AbilityButton.Y, .5f, "Great!", AttackPower);
                EnabledButtons(false, AttackFast);
                break;

            case 4:

                CheckAbilityButton(ability.abilityButtons[0], AbilityButton.Z, .5f, "Well done!", AttackBase, AttackFast, AttackPower);

                EnabledButtons(false, AttackPower);

                // From here on, only the buttons of the first combo are accepted.
                AbilityButtonsController.SetOnlyAllowedAbilityButtons(new List<AbilityButton>()
                {
                    AbilityButton.A1,AbilityButton.Y,AbilityButton.Z
                });
                SetPressButtons(AttackBase, AttackFast, AttackPower);
                FingerRect.position = AttackBase.position; // move finger to combo start position
                // Starts spawning trail effects behind the finger for the combo stages.
                StartCoroutine(FingerTrail());
                FingerRect.position = AttackBase.position; // move finger to combo start position
                // A zero start position makes the first combo glide begin from AttackBase.
                m_currentComboButtonStartPosition = Vector3.zero;

                break;

            case 5:
                // Only the exact order A1, Y, Z advances; an ability with other buttons leaves the
                // stage unchanged.
                if (isAbilityCombo(ability, AbilityButton.A1, AbilityButton.Y, AbilityButton.Z))
                {
                    AbilityButtonsController.SetOnlyAllowedAbilityButtons(new List<AbilityButton>()
                    {
                        AbilityButton.A1,AbilityButton.Y,AbilityButton.X
                    });
                    EnabledButtons(true, AttackKick);
                    EnabledButtons(false, AttackPower);
                    PrepareNextStage(2f, "Awesome!", 1.5f);
                    SetPressButtons(AttackBase, AttackFast, AttackKick);
                    FingerRect.position = AttackBase.position; // move finger to combo start position
                    m_currentComboButtonStartPosition = Vector3.zero;
                }
                break;

            case 6:
                if (isAbilityCombo(ability, AbilityButton.A1, AbilityButton.Y, AbilityButton.X))
                {
                    AbilityButtonsController.SetOnlyAllowedAbilityButtons(new List<AbilityButton>()
                    {
                        AbilityButton.X,AbilityButton.Y,AbilityButton.Z
                    });
                    EnabledButtons(true, AttackPower);
                    EnabledButtons(false, AttackBase);
                    PrepareNextStage(2f, "Excellent!", 1.5f);
                    SetPressButtons(AttackKick, AttackFast, AttackPower);
                    FingerRect.position = AttackKick.position; // move finger to combo start position
                    m_currentComboButtonStartPosition = Vector3.zero;
                }
                break;

            // Any ability activation in stage 7 ends the tutorial.
            case 7:
                StopCoroutine("FingerTrail");
                PrepareNextStage(1f, string.Empty, 0.5f);
                StartCoroutine(ShowTutorialMessage("Finish Him!", 2f));
                // Destroys the finger, after which FingerTrail stops spawning effects because its
                // FingerRect check fails.
                FinishTutorial();
                break;
        }
    }
    /// <summary>
    /// When the button matches, enables the next buttons after disableTime, and shows the
    /// compliment and advances the stage after that same delay.
    /// </summary>
    private void CheckAbilityButton(AbilityButton pressedButton, AbilityButton referenceButton, float disableTime, string complimentText, params RectTransform[] enabledButtons )
    {
        if (pressedButton == referenceButton)
        {
            ExecuteAfterDelay(() => { EnabledButtons(true, enabledButtons); }, disableTime);

            PrepareNextStage(disableTime, complimentText, disableTime);
        }
    }

    /// <summary>
    /// Buttons with a RageTimer toggle their coloured image. AttackBase, which has none, is made
    /// transparent or given back its saved colour. Any Button or EventTrigger on the object is
    /// toggled as well, so a hidden button also stops taking input.
    /// </summary>
    private void EnabledButtons(bool enabled, params RectTransform[] buttons) 
    {
        foreach (RectTransform button in buttons)
        {
            var rageTimer = button.gameObject.GetComponent<RageTimer>();
            if (rageTimer != null)
            {
                rageTimer.EnableColoredImage(enabled);
            }
            else if (button == AttackBase)
            {
                Color attackBaseColor = AttackBaseColor;
                if (!enabled)
                {
                    attackBaseColor = Color.clear;
                }
                button.GetComponent<Image>().color = attackBaseColor;
            }
                       
            var uibutton = button.GetComponent<Button>();
            if (uibutton != null)
            {
                uibutton.interactable = enabled;
            }

            var eventTrigger = button.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (eventTrigger != null)
            {
                eventTrigger.enabled = enabled;
            }
        }
    }

    /// <summary>
    /// Hides the finger, shows text after messageDelay and advances the stage after timer.
    /// SetNextStage shows the finger again.
    /// </summary>
    private void PrepareNextStage(float timer, string text, float messageDelay = 0.5f)
    {
        StopCoroutine("PressButtonLoop");
        FingerRect.gameObject.SetActive(false);
        StartCoroutine(ShowTutorialMessage(text, messageDelay));
        StartCoroutine(SetNextStage(timer));
    }

    /// <summary>
    /// Requires exactly three buttons in the given order. For example, [A1, Y, Z] matches stage 5,
    /// but [Y, A1, Z] does not.
    /// </summary>
    private bool isAbilityCombo(Ability ability, AbilityButton first, AbilityButton second, AbilityButton third)
    {
        if (ability.abilityButtons.Count == 3 &&
            ability.abilityButtons[0] == first &&
            ability.abilityButtons[1] == second &&
            ability.abilityButtons[2] == third)
        {
            return true;
        }
        return false;
    }

    private void SetPressButtons(RectTransform first, RectTransform second, RectTransform third)
    {
        isButtonComplete = new bool[3];
        PressButtons = new RectTransform[3];
        PressButtons[0] = first;
        PressButtons[1] = second;
        PressButtons[2] = third;
    }

    private void DisableEnemyAI()
    {
        GameplayController.runtime.isComputeAI = false;
    }

    private void EnableEnemyAI()
    {
        GameplayController.runtime.isComputeAI = true;
    }

    /// <summary>
    /// Halves nothing; it saves the current coefficient and sets it to 0.5 for the tutorial.
    /// </summary>
    private void DecreaseKoefLevel()
    {
        m_initialKoefLevel = GameplayController.runtime.koef_curLevel;
        GameplayController.runtime.koef_curLevel = 0.5f;
    }

    private void ResetKoefLevel()
    {
        GameplayController.runtime.koef_curLevel = m_initialKoefLevel;
    }

    private IEnumerator ShowTutorialMessage(string text, float messageDelay = 2f)
    {
        yield return new WaitForSeconds(messageDelay);
        TutorialAnimator.SetTrigger("Good");
        ComplimentText.text = text;
    }

    /// <summary>
    /// The only place the stage number increases; StartTutorial is the only place that resets it.
    /// </summary>
    private IEnumerator SetNextStage(float timer)
    {
        yield return new WaitForSeconds(timer);
        m_tutorialStage++;
        
        if (FingerRect)
        {
            FingerRect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Plays the press animation. For Block, it also begins and ends a block through the controller
    /// around the press time.
    /// </summary>
    private IEnumerator PressButtonLoop(Animator animator, AbilityButton button, float pressTime, float waitTime)
    {
        animator.SetTrigger("Pressed");

        if (button == AbilityButton.Block)
        {
            AbilityButtonsController.BlockBegan();
        }

        yield return new WaitForSeconds(pressTime);

        animator.SetTrigger("Normal");
        
        if (button == AbilityButton.Block)
        {
            AbilityButtonsController.BlockEnded();
        }       
        
        yield return new WaitForSeconds(waitTime);
        // Clearing m_blockFlag for every button lets stage 1 replay its demo. The other stages'
        // flags stay set.
        m_blockFlag = false;
    }

    /// <summary>
    /// Each pass spawns a trail effect at the finger and reparents it to this object. It then stays
    /// where it was spawned while the finger moves on, and it is destroyed after 1 s.
    /// </summary>
    private IEnumerator FingerTrail()
    {
        yield return new WaitForEndOfFrame();
        while (true)
        {
            if (FingerRect && FingerRect.gameObject.activeSelf)
            {
                GameObject obj = Instantiate(FingerTrailEffect);
                RectTransform rect = obj.GetComponent<RectTransform>();
                rect.SetParent(FingerRect);
                rect.localPosition = Vector3.zero;

                
                // SetParent keeps world position by default, so the effect stays at the finger's
                // spot.
                rect.SetParent(this.transform);
                rect.localScale = Vector3.one;
                // One sibling index below the finger, so the effect is drawn before the finger.
                rect.SetSiblingIndex(FingerRect.GetSiblingIndex() - 1);

                Destroy(obj, 1f);
            }
            // The delay is tiny, for example 0.05/1080/1000 s, so in practice the loop resumes
            // every frame.
            yield return new WaitForSeconds((0.05f) / Screen.height / 1000f);
        }
    }

    /// <summary>
    /// Runs on this component, so StopAllCoroutines cancels callbacks that are still pending,
    /// unlike those given to CoroutineRunner.Instance.
    /// </summary>
    public void ExecuteAfterDelay(System.Action callback, float delay)
    {
        StartCoroutine(ExecuteAfterDelayCoroutine(callback, delay));
    }

    private IEnumerator ExecuteAfterDelayCoroutine(System.Action callback, float delay)
    {
        yield return new WaitForSeconds(delay);

        callback();
    }
}
