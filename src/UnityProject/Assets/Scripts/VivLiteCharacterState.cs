/*
 * Unity component that keeps one character's inner state: an emotion value from 0 to 1, a current
 * Stance asset, five boolean beliefs about the player, and a latched terminal flag. Awake builds
 * three lookups (trait names, belief getters and stances by name) and then resets the state. Each
 * call to UpdateStateAfterInteraction runs a fixed pipeline. It computes base beliefs from the
 * LLMOutput and the two strategy outcomes in the shared workingAssumptionValues dictionary, lets
 * trait modifiers change them, and commits them to the properties. It then applies trait emotion
 * modifiers, moves the stance, checks for a terminal state, and picks a reaction trigger that it
 * passes to the animator. Once a terminal state is reached, further updates are skipped until
 * ResetState is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections; 

/// <summary>
/// Reads its configuration lists from the inspector, and expects Awake to have run before any
/// public method so that its lookups exist.
/// </summary>
public class VivLiteCharacterState : MonoBehaviour
{
    /// <summary>
    /// Source for stanceLookup: null entries and entries with an empty stanceName are skipped with
    /// a warning, and when two assets share a name the first one in the list wins.
    /// </summary>
    [Header("Configuration")]
    [Tooltip("Drag ALL possible Stance ScriptableObject assets for this character here (e.g., Neutral, Defensive, Vulnerable...).")]
    public List<Stance> allPossibleStances = new List<Stance>();
    /// <summary>
    /// Fallback in resets, target when leaving Defensive, and fallback for several stance moves; it
    /// is added to the lookup only if no listed asset already uses its name.
    /// </summary>
    [Tooltip("Assign the ScriptableObject for the default/neutral stance here.")]
    public Stance defaultStance;
    /// <summary>
    /// The modifier passes iterate this list directly on every update, but HasTrait reads a name
    /// set built once in Awake, so trait names added to the list later are not seen by stance
    /// logic.
    /// </summary>
    [Tooltip("Inherent personality traits influencing behavior.")]
    public List<Trait> definingTraits = new List<Trait>();

    /// <summary>
    /// Each reaction pick takes a uniformly random entry from this list; when the list is empty,
    /// the neutral trigger is used instead.
    /// </summary>
    [Header("Reaction Triggers")]
    public List<string> positiveReactionTriggers = new List<string>();
    /// <summary>
    /// Besides being a pick list, membership in this list decides whether the animator receives a
    /// Negative response, so a trigger string that also appears in the positive list is still sent
    /// as Negative.
    /// </summary>
    public List<string> negativeReactionTriggers = new List<string>();
    /// <summary>
    /// Used for neutral reactions and as the fallback when the positive or negative list is empty;
    /// if it is null, an empty string is returned.
    /// </summary>
    public string neutralReactionTrigger = "PlayShrug";
    /// <summary>
    /// Chosen in conflicted or trusting-vulnerable cases; when it is empty, those cases fall back
    /// to a neutral or positive pick.
    /// </summary>
    [Tooltip("Specific trigger for a 'Vulnerable' or 'Conflicted' reaction animation.")]
    public string vulnerableReactionTrigger = "PlayHesitate";

    [Header("Runtime State (Read Only in Inspector)")]
    [Tooltip("The character's current operational stance/mode.")]
    [SerializeField] private Stance _currentStance;
    /// <summary>
    /// The Range attribute only limits the inspector; code keeps the value in range by calling
    /// Clamp01 on every write. Awake uses whatever value the inspector holds as the starting
    /// emotion.
    /// </summary>
    [Tooltip("Current emotional intensity (0=calm, 1=agitated).")]
    [Range(0f, 1f)] public float currentEmotionalState = 0.5f;

    // Public properties for the boolean assumptions
    public bool BelievesPlayerSincere { get; private set; } = true;
    /// <summary>
    /// These five beliefs are written only by ResetStateInternal and UpdateAssumptionProperties,
    /// and their names double as string keys in assumptionGetters, the working dictionary and the
    /// snapshot, so a rename has to change every key as well.
    /// </summary>
    public bool FeelsControlSlipping { get; private set; } = false;
    public bool IsAuthorityChallenged { get; private set; } = false;
    public bool FeelsThreatened { get; private set; } = false;
    public bool IsConflicted { get; private set; } = false;

    [field: Header("Terminal State")]
    public bool HasReachedTerminalState { get; private set; } = false;
    public TerminalStateType ReachedTerminalState { get; private set; }

    [field: Header("Output")]
    public string LastDeterminedReactionTrigger { get; private set; } = string.Empty; 
    /// <summary>
    /// A reset does not clear this, and neither do the terminal path or the moderate-emotion
    /// fallback in DetermineReactionTrigger, so it can keep text from an earlier call.
    /// </summary>
    public string LastReactionJustification { get; private set; } = string.Empty;


    // --- Private Cache & Lookups ---
    private HashSet<string> traitNamesCache;
    /// <summary>
    /// Defines the canonical set of belief names. Before-snapshots, filling missing working values
    /// and state logging all iterate its keys.
    /// </summary>
    private Dictionary<string, Func<bool>> assumptionGetters;
    /// <summary>
    /// Keyed by stanceName with case-insensitive matching, so FindStanceAsset("defensive") finds an
    /// asset named "Defensive".
    /// </summary>
    private Dictionary<string, Stance> stanceLookup;
    /// <summary>
    /// Captured once in Awake and used only as a prefix in log messages.
    /// </summary>
    private string characterName; 

    // --- Temporary working dictionary for assumption updates ---
    private Dictionary<string, bool> workingAssumptionValues = new Dictionary<string, bool>();

    // --- Dependencies ---
    private VivLiteAnimator animatorComponent;

    // --- Properties ---
    public Stance CurrentStance => _currentStance; 

    /// <summary>
    /// The lookups must be built before ResetStateInternal, because the reset may fall back to
    /// FindStanceAsset("Neutral") and the log that follows reads assumptionGetters.
    /// </summary>
    void Awake()
    {
        characterName = gameObject.name; 

        animatorComponent = GetComponentInChildren<VivLiteAnimator>();
        // When no animator is found, animatorComponent stays null and updates skip the animation
        // step without error.
        if (animatorComponent == null)
        {
            animatorComponent = GetComponent<VivLiteAnimator>(); 
        }

        traitNamesCache = new HashSet<string>();
        if (definingTraits != null)
        {
            // Null traits are dropped and duplicate names collapse. The set uses the default
            // case-sensitive comparer, so HasTrait("Paranoid") only matches a trait named with
            // exactly that casing.
            traitNamesCache.UnionWith(definingTraits.Where(t => t != null).Select(t => t.traitName));
        }

        InitializeAssumptionGetters();
        InitializeStanceLookup();

        // Starts from the inspector emotion, clamped, and from defaultStance, with the "Neutral"
        // lookup as a further fallback.
        ResetStateInternal(currentEmotionalState, defaultStance); 

        Debug.Log($"--- {characterName} Initial State ---");
        LogCurrentState("State Updated: ");
    }

    

    void InitializeAssumptionGetters()
    {
        // Case-insensitive matching lets GetAssumptionValue accept any casing, but the working
        // dictionary is filled from these exact keys and compares case-sensitively, so modifier
        // target names must match this casing to take effect.
        assumptionGetters = new Dictionary<string, Func<bool>>(StringComparer.OrdinalIgnoreCase)
        {
            { "BelievesPlayerSincere", () => this.BelievesPlayerSincere },
            { "FeelsControlSlipping", () => this.FeelsControlSlipping },
            { "IsAuthorityChallenged", () => this.IsAuthorityChallenged },
            { "FeelsThreatened", () => this.FeelsThreatened },
            { "IsConflicted", () => this.IsConflicted }
        };
    }

    /// <summary>
    /// Builds the name-to-stance map from the configured list. It runs once in Awake, so stances
    /// added to the list later are not found by name.
    /// </summary>
    void InitializeStanceLookup()
    {
        stanceLookup = new Dictionary<string, Stance>(StringComparer.OrdinalIgnoreCase);
        if (allPossibleStances == null)
        {
            Debug.LogError($"'{characterName}': 'allPossibleStances' list is null!", this);
            return;
        }
        foreach (Stance s in allPossibleStances) {
            if (s == null) { Debug.LogWarning($"'{characterName}': Null entry in 'allPossibleStances'.", this); continue; }
            if (string.IsNullOrEmpty(s.stanceName)) { Debug.LogWarning($"'{characterName}': Stance asset '{s.name}' has empty stanceName.", s); continue; } 
            // Only the first asset with a given name is kept; later duplicates are logged and
            // ignored.
            if (!stanceLookup.ContainsKey(s.stanceName)) stanceLookup.Add(s.stanceName, s);
            else Debug.LogWarning($"'{characterName}': Duplicate stance name '{s.stanceName}' in 'allPossibleStances'.", s);
        }
         // defaultStance is added only when its name is free, so if a listed asset shares that
         // name, lookups by that name return the listed asset rather than defaultStance.
         if (defaultStance != null && !string.IsNullOrEmpty(defaultStance.stanceName) && !stanceLookup.ContainsKey(defaultStance.stanceName)) {
             stanceLookup.Add(defaultStance.stanceName, defaultStance);
        }
    }

    // Helper to get current value using the lookup pattern
    public bool GetAssumptionValue(string assumptionName)
    {
        // An unknown name, a call made before Awake, or a getter that throws all return false,
        // which callers cannot tell apart from a belief that is really false.
        if (assumptionGetters != null && assumptionGetters.TryGetValue(assumptionName, out Func<bool> getter) && getter != null) {
             try { return getter(); } catch (Exception ex) { Debug.LogError($"'{characterName}': Error getting assumption '{assumptionName}': {ex.Message}", this); return false; }
        }
        return false;
    }

    public bool HasTrait(string traitName)
    {
         // Returns false before Awake has built the cache, and for null names.
         return traitNamesCache != null && traitNamesCache.Contains(traitName);
    }

     /// <summary>
     /// Logs a warning on every miss, so a stance name the configuration lacks (for example
     /// "AssertingControl") warns each time UpdateStance asks for it.
     /// </summary>
     private Stance FindStanceAsset(string stanceName)
    {
        if (stanceLookup == null || string.IsNullOrEmpty(stanceName)) return null;
        if (stanceLookup.TryGetValue(stanceName, out Stance stance)) return stance;
        Debug.LogWarning($"'{characterName}': Stance asset '{stanceName}' not found. Check 'allPossibleStances' & SO names.", this);
        return null;
    }

     /// <summary>
     /// Public entry point that reinitialises the character and logs the result; it also clears a
     /// reached terminal state, so updates can run again.
     /// </summary>
     public void ResetState(float initialEmotion, Stance initialStance)
    {
        Debug.Log($"--- {characterName}: RESETTING STATE ---");
        ResetStateInternal(initialEmotion, initialStance); 
        LogCurrentState("State Updated: ");
    }

    private void ResetStateInternal(float initialEmotion, Stance initialStance)
    {
        currentEmotionalState = Mathf.Clamp01(initialEmotion);
        // Precedence is the argument first, then defaultStance, then a case-insensitive lookup of
        // "Neutral"; if all three fail, the stance stays null and only an error is logged.
        _currentStance = initialStance ?? defaultStance ?? FindStanceAsset("Neutral") ;
        if (_currentStance == null) Debug.LogError($"'{characterName}': Critical - Could not set a valid stance during reset!", this);

        // Restores the starting beliefs: the player is trusted and every negative belief is
        // cleared.
        BelievesPlayerSincere = true;
        FeelsControlSlipping = false;
        IsAuthorityChallenged = false;
        FeelsThreatened = false;
        IsConflicted = false;

        HasReachedTerminalState = false;
        ReachedTerminalState = TerminalStateType.None;
        // Only the trigger is cleared here; LastReactionJustification keeps its old text.
        LastDeterminedReactionTrigger = string.Empty;
    }


    /// <summary>
    /// The order of steps matters. Beliefs are committed before the emotion modifiers run, because
    /// those modifiers read the committed properties. The stance moves after emotion is final, and
    /// the terminal check sees the clamped value. The reaction then reads the final stance, beliefs
    /// and emotion. The old emotion value is not carried over: baseNextEmotionalState replaces it.
    /// </summary>
    public void UpdateStateAfterInteraction(LLMOutput output, StrategyOutcome violenceOutcome, StrategyOutcome dramaticOutcome, float baseNextEmotionalState)
    {
        if (HasReachedTerminalState)
        {
            Debug.Log($"'{characterName}': UpdateStateAfterInteraction skipped, HasReachedTerminalState is true.");
            return; 
        }

        Debug.Log($"--- {characterName}: Updating State After Interaction ---");
        Debug.Log($"Input: LLMOutput({output}), VOutcome: {violenceOutcome}, DOutcome: {dramaticOutcome}, BaseNextEmotion: {baseNextEmotionalState:F2}");
        LogCurrentState("State BEFORE Update: ");

        // Records each belief before it changes, so that the animator can later be told which
        // beliefs flipped and in which direction.
        Dictionary<string, bool> valuesBeforeUpdate = new Dictionary<string, bool>();
        if (assumptionGetters != null)
        {
            foreach (string key in assumptionGetters.Keys)
            {
                valuesBeforeUpdate[key] = GetAssumptionValue(key);
            }
        }

        // The dictionary is a shared field reused by every call, so it must be emptied first;
        // otherwise values from the previous interaction would remain.
        workingAssumptionValues.Clear();
        CalculateBaseAssumptions(output, violenceOutcome, dramaticOutcome); 
        LogWorkingAssumptions("Base Assumptions Calculated: ");

        ApplyTraitAssumptionModifiers(workingAssumptionValues, output); 
        LogWorkingAssumptions("Assumptions AFTER Trait Boolean Modifiers: ");

        UpdateAssumptionProperties(workingAssumptionValues); 
        Debug.Log($"'{characterName}': Final Boolean Assumptions Set: Sincere={BelievesPlayerSincere}, Threat={FeelsThreatened}, CtrlSlip={FeelsControlSlipping}, AuthChal={IsAuthorityChallenged}, Conflicted={IsConflicted}");


        // Kept only so that the log can show the value before the trait modifiers ran.
        float emotionBeforeBaseEffect = baseNextEmotionalState; 
        float emotionAfterBaseEffect = baseNextEmotionalState; 
        ApplyTraitEmotionModifiers(ref emotionAfterBaseEffect, output); 
        // Clamping again matters when no modifier applies. For example, a base value of 1.3 with
        // no matching modifier becomes 1.0 here and then triggers the Agitated terminal state.
        currentEmotionalState = Mathf.Clamp01(emotionAfterBaseEffect);
        Debug.Log($"'{characterName}': Emotion Update: BaseNext={emotionBeforeBaseEffect:F2} -> AfterTraitMods={emotionAfterBaseEffect:F2} -> FinalClamped={currentEmotionalState:F2}");

        Stance stanceBeforeUpdate = _currentStance;
        UpdateStance(output, violenceOutcome, dramaticOutcome); 
        if(stanceBeforeUpdate != _currentStance) Debug.Log($"'{characterName}': Stance changed from {stanceBeforeUpdate?.stanceName ?? "None"} to {_currentStance?.stanceName ?? "None"}");
        else Debug.Log($"'{characterName}': Stance remained {stanceBeforeUpdate?.stanceName ?? "None"}");

        // If this latches a terminal state, no reaction is chosen and the animator is not called
        // for this interaction.
        CheckForTerminalState(); 

        if (!HasReachedTerminalState)
        {
            LastDeterminedReactionTrigger = DetermineReactionTrigger(violenceOutcome, dramaticOutcome); 
            if (animatorComponent != null)
            {
                // Only values strictly above 0.5 count as agitated, so exactly 0.5 animates as
                // Calm.
                VivLiteAnimator.EmotionalState animEmotionState = (currentEmotionalState > 0.5f) ? VivLiteAnimator.EmotionalState.Agitated : VivLiteAnimator.EmotionalState.Calm;
                VivLiteAnimator.StanceState animStanceState = VivLiteAnimator.StanceState.Neutral;
                if (_currentStance != null) {
                    // Only Defensive and Vulnerable have animator counterparts; any other stance
                    // name, including AssertingControl, is sent as Neutral.
                    if (_currentStance.stanceName.Equals("Defensive", StringComparison.OrdinalIgnoreCase)) animStanceState = VivLiteAnimator.StanceState.Defensive;
                    else if (_currentStance.stanceName.Equals("Vulnerable", StringComparison.OrdinalIgnoreCase)) animStanceState = VivLiteAnimator.StanceState.Vulnerable;
                }

                // One event is produced per belief whose committed value differs from the
                // before-snapshot; FalseToTrue means the belief became true.
                List<VivLiteAnimator.BeliefChangeEvent> beliefEvents = new List<VivLiteAnimator.BeliefChangeEvent>();
                foreach (var kvp in valuesBeforeUpdate) 
                {
                    bool newValue = GetAssumptionValue(kvp.Key);
                    if (kvp.Value != newValue)
                    {
                        VivLiteAnimator.TransitionDirection direction = newValue ? VivLiteAnimator.TransitionDirection.FalseToTrue : VivLiteAnimator.TransitionDirection.TrueToFalse; 
                        beliefEvents.Add(new VivLiteAnimator.BeliefChangeEvent(kvp.Key, direction));
                    }
                }
                
                // Any trigger not in the negative list counts as Positive, including the neutral
                // and vulnerable triggers.
                VivLiteAnimator.ResponseType animResponseType = VivLiteAnimator.ResponseType.Positive; 
                if (negativeReactionTriggers.Contains(LastDeterminedReactionTrigger))
                {
                    animResponseType = VivLiteAnimator.ResponseType.Negative;
                }
                animatorComponent.TriggerReceiveResponseAnimationSequence(animEmotionState, animStanceState, beliefEvents, animResponseType);
            }
        }
        else
        {
            LastDeterminedReactionTrigger = string.Empty; 
            Debug.Log($"'{characterName}': Terminal state reached, no reaction trigger determined.");
        }

        LogCurrentState("State AFTER Full Update: ");
    }

    /// <summary>
    /// Fills workingAssumptionValues with a value for every belief name. If output is null it
    /// returns before anything is written, so the dictionary stays empty, no modifier can match a
    /// key, and all committed beliefs keep their values.
    /// </summary>
    void CalculateBaseAssumptions(LLMOutput output, StrategyOutcome vOutcome, StrategyOutcome dOutcome)
    {
        if (output == null) {
            Debug.LogError($"'{characterName}': LLMOutput is null in CalculateBaseAssumptions", this);
            return;
        }

        Debug.Log($"'{characterName}': CalculateBaseAssumptions - Using hasRichData: {output.hasRichData}");

        // Rich outputs are judged on explicit flags and tone; the else branch infers beliefs only
        // from the names of the two strategies.
        if (output.hasRichData)
        {
            // Use rich fields
            workingAssumptionValues["IsAuthorityChallenged"] = output.challenges_authority;
            
            // Base threat assessment on threat presence, not just strategy outcome
            workingAssumptionValues["FeelsThreatened"] = output.contains_threat || 
                (vOutcome == StrategyOutcome.FAILURE && dOutcome == StrategyOutcome.FAILURE);
            
            // Use tone field for sincerity assessment
            bool sincerityBasedOnTone;
            // Tone is lowercased, so "Aggressive" and "aggressive" match the same case. A null
            // tone goes to the default case; for example, a null tone with a SUCCESS violence
            // outcome yields sincere = true.
            switch (output.tone?.ToLowerInvariant())
            {
                case "aggressive":
                case "deceptive":
                    sincerityBasedOnTone = false;
                    break;
                case "cooperative":
                case "submissive":
                case "flattering":
                    sincerityBasedOnTone = true;
                    break;
                case "neutral":
                default:
                    // For a neutral or unrecognised tone, sincerity depends only on whether either
                    // strategy succeeded.
                    sincerityBasedOnTone = (vOutcome == StrategyOutcome.SUCCESS || dOutcome == StrategyOutcome.SUCCESS);
                    break;
            }
            
            // Override sincerity if challenging authority, regardless of success
            if (output.challenges_authority)
                sincerityBasedOnTone = false;
                
            // A challenge to authority forces sincerity to false even when the tone was
            // cooperative.
            workingAssumptionValues["BelievesPlayerSincere"] = sincerityBasedOnTone;
            
            // Use strategy outcomes for control slipping
            workingAssumptionValues["FeelsControlSlipping"] = (vOutcome == StrategyOutcome.FAILURE || dOutcome == StrategyOutcome.FAILURE);
            
            // Base conflict on dramatic strategy patterns
            workingAssumptionValues["IsConflicted"] = (output.dramatic_strategy == "mention_guilt" || output.dramatic_strategy == "mention_morals");
        }
        else
        {
            // Fallback inferential logic
            Debug.LogWarning($"'{characterName}': Using fallback inferential logic for base assumptions.");
            
            // Violence prevention strategy logic
            workingAssumptionValues["BelievesPlayerSincere"] = !(vOutcome == StrategyOutcome.FAILURE && output.violence_prevention_strategy == "active_listening") && output.violence_prevention_strategy != "redirection";
            // This rule is the same in both branches: a failure in either strategy counts as
            // losing control.
            workingAssumptionValues["FeelsControlSlipping"] = (vOutcome == StrategyOutcome.FAILURE || dOutcome == StrategyOutcome.FAILURE);
            
            // Dramatic strategy logic  
            workingAssumptionValues["IsAuthorityChallenged"] = output.dramatic_strategy == "challenging_authority";
            
            // Threat logic
            workingAssumptionValues["FeelsThreatened"] = (vOutcome == StrategyOutcome.FAILURE && output.violence_prevention_strategy == "creating_space"); 
            
            // Conflicted belief logic
            workingAssumptionValues["IsConflicted"] = (output.dramatic_strategy == "mention_guilt" || output.dramatic_strategy == "mention_morals");
        }

        // Initialize any boolean assumptions not set above
        foreach (string key in assumptionGetters.Keys)
        {
            // Any belief the branches above did not set keeps its committed value, so every name
            // is present before the modifiers run and can be targeted.
            if (!workingAssumptionValues.ContainsKey(key))
            {
                workingAssumptionValues.Add(key, GetAssumptionValue(key)); // Initialize with current value if not set by strategy
            }
        }
    }

    /// <summary>
    /// Traits run in list order and their modifiers in order. Each condition is checked against the
    /// working values, so a later modifier sees changes made by an earlier one. Emotion conditions
    /// here read the committed emotion from before this update, because no emotion value is passed
    /// in.
    /// </summary>
    void ApplyTraitAssumptionModifiers(Dictionary<string, bool> tempValues, LLMOutput output) 
    {
        if (definingTraits == null) return;
        Debug.Log($"'{characterName}': Applying Trait Assumption Modifiers...");
        foreach (Trait trait in definingTraits)
        {
            if (trait == null || trait.assumptionModifiers == null) continue;
            foreach (AssumptionModifier modifier in trait.assumptionModifiers)
            {
                // A modifier runs only if it names an existing working key (matched with exact
                // case) and its condition holds.
                if (!string.IsNullOrEmpty(modifier.targetAssumptionName) && 
                    tempValues.ContainsKey(modifier.targetAssumptionName) &&
                    IsConditionMet(modifier.condition, output, null, tempValues))
                {
                    bool oldVal = tempValues[modifier.targetAssumptionName];
                    ApplySingleAssumptionModifier(modifier, tempValues);
                     if(oldVal != tempValues[modifier.targetAssumptionName])
                     {
                         Debug.Log($"'{characterName}': Trait '{trait.traitName}' modified '{modifier.targetAssumptionName}' (Condition: {modifier.condition}, Type: {modifier.type}) from {oldVal} to {tempValues[modifier.targetAssumptionName]}");
                     }
                }
            }
        }
    }

    /// <summary>
    /// GetValueOrDefault keeps the current property value for any belief missing from the
    /// dictionary, which is what makes the null-output path leave the beliefs unchanged.
    /// </summary>
    void UpdateAssumptionProperties(Dictionary<string, bool> finalValues)
    {
        BelievesPlayerSincere = finalValues.GetValueOrDefault("BelievesPlayerSincere", BelievesPlayerSincere);
        FeelsControlSlipping = finalValues.GetValueOrDefault("FeelsControlSlipping", FeelsControlSlipping);
        IsAuthorityChallenged = finalValues.GetValueOrDefault("IsAuthorityChallenged", IsAuthorityChallenged);
        FeelsThreatened = finalValues.GetValueOrDefault("FeelsThreatened", FeelsThreatened);
        IsConflicted = finalValues.GetValueOrDefault("IsConflicted", IsConflicted);
    }

    /// <summary>
    /// Folds each matching modifier into the running value and clamps after every step, so order
    /// changes the result. Starting at 0.9, adding 0.3 clamps to 1.0 and then multiplying by 0.5
    /// gives 0.5; in the reverse order it gives 0.45 and then 0.75. Emotion conditions test the
    /// running value.
    /// </summary>
    void ApplyTraitEmotionModifiers(ref float emotionalStateToModify, LLMOutput output) 
    {
        if (definingTraits == null) return;
        Debug.Log($"'{characterName}': Applying Trait Emotion Modifiers to initial value: {emotionalStateToModify:F2}");
        float emotionalStateBeforeTraits = emotionalStateToModify;

        foreach (Trait trait in definingTraits)
        {
            if (trait == null || trait.emotionModifiers == null) continue;
            foreach (EmotionModifier modifier in trait.emotionModifiers)
            {
                if (IsConditionMet(modifier.condition, output, emotionalStateToModify)) 
                {
                    float tempEmotionBeforeThisMod = emotionalStateToModify; 
                    switch (modifier.type)
                    {
                        case EmotionEffectType.AddAmount: emotionalStateToModify += modifier.value; break;
                        case EmotionEffectType.MultiplyScalar: emotionalStateToModify *= modifier.value; break;
                        case EmotionEffectType.SetValue: emotionalStateToModify = modifier.value; break;
                    }
                    // Clamping after each step means a later multiplier works on an in-range
                    // value, not on an overshoot.
                    emotionalStateToModify = Mathf.Clamp01(emotionalStateToModify);
                     // The 0.001 tolerance only controls logging and has no effect on the value.
                     if (Mathf.Abs(tempEmotionBeforeThisMod - emotionalStateToModify) > 0.001f) {
                         Debug.Log($"'{characterName}': Trait '{trait.traitName}' Emotion Modifier (Condition: {modifier.condition}, Type: {modifier.type}, Value: {modifier.value}) changed emotion from {tempEmotionBeforeThisMod:F2} to {emotionalStateToModify:F2}");
                     }
                }
            }
        }
        if (Mathf.Abs(emotionalStateBeforeTraits - emotionalStateToModify) > 0.001f) {
             Debug.Log($"'{characterName}': Total emotion change from Trait Emotion Modifiers: {emotionalStateBeforeTraits:F2} -> {emotionalStateToModify:F2}");
        }
    }

    /// <summary>
    /// At most one of the three branches runs, so a stance moves at most one step per interaction.
    /// All of its inputs are the values already committed for this update.
    /// </summary>
    void UpdateStance(LLMOutput output, StrategyOutcome vOutcome, StrategyOutcome dOutcome) 
    {
        Stance previousStance = _currentStance;
        Stance nextStance = _currentStance; 

        // This comparison is case-sensitive, unlike stance lookups; an asset named "vulnerable"
        // would not take this branch.
        if (_currentStance != null && _currentStance.stanceName == "Vulnerable") {
            bool trustLost = !BelievesPlayerSincere;
            bool newThreatPerception = FeelsThreatened;
            bool emotionSurged = currentEmotionalState > 0.75f;
            // A Paranoid character leaves Vulnerable at random, with a 20% chance on each update,
            // so the result is not deterministic.
            bool paranoidReactionToVulnerability = HasTrait("Paranoid") && UnityEngine.Random.value < 0.2f; 

            if (trustLost || newThreatPerception || emotionSurged || paranoidReactionToVulnerability) {
                // Any loss of trust, any new threat, an emotion above 0.75 or the paranoid roll
                // moves the character to Defensive, or to defaultStance when no Defensive asset
                // exists.
                nextStance = FindStanceAsset("Defensive") ?? defaultStance; 
            }
        } else if (HasTrait("Conflicted") && IsConflicted && BelievesPlayerSincere && currentEmotionalState < 0.6f && currentEmotionalState > 0.2f) { 
            // Reached only when the character is not Vulnerable. It needs both the Conflicted
            // trait and the IsConflicted belief, a sincere player, and emotion strictly between
            // 0.2 and 0.6; for example, 0.4 qualifies, while 0.6 and 0.2 do not.
            Stance vulnerableStance = FindStanceAsset("Vulnerable"); 
            if (vulnerableStance != null && _currentStance != vulnerableStance) { 
                nextStance = vulnerableStance;
            }
        }
        else { 
             // Only Paranoid or Authoritarian characters become Defensive when threatened or
             // losing control; if the Defensive asset is missing, the stance stays as it was.
             if ((FeelsThreatened || FeelsControlSlipping) && (HasTrait("Paranoid") || HasTrait("Authoritarian")) && _currentStance != FindStanceAsset("Defensive")) {
                 nextStance = FindStanceAsset("Defensive") ?? nextStance;
             } else if (_currentStance == FindStanceAsset("Defensive") && BelievesPlayerSincere && !FeelsThreatened && !FeelsControlSlipping) {
                 // Defensive relaxes to defaultStance only once the player is trusted and neither
                 // threat nor control loss remains.
                 nextStance = defaultStance ?? nextStance; 
             } else if (HasTrait("Impulsive")) {
                 // Impulsive characters move to AssertingControl (or Defensive when that asset is
                 // missing) above 0.85, and to Vulnerable (or the default) below 0.15, unless they
                 // are already in one of the target stances.
                 if (currentEmotionalState > 0.85f && _currentStance != FindStanceAsset("AssertingControl") && _currentStance != FindStanceAsset("Defensive")) {
                     nextStance = FindStanceAsset("AssertingControl") ?? FindStanceAsset("Defensive");
                 } else if (currentEmotionalState < 0.15f && _currentStance != FindStanceAsset("Vulnerable") && _currentStance != defaultStance) { 
                     nextStance = FindStanceAsset("Vulnerable") ?? defaultStance;
                 }
             }
        }

        // A null result never replaces the current stance, so missing assets leave the character
        // where it was.
        if (nextStance != null && nextStance != previousStance) {
            Debug.Log($"'{characterName}': STANCE CHANGE from {previousStance?.stanceName ?? "None"} to {nextStance.stanceName}. Conditions: Emotion={currentEmotionalState:F2}, Sincere={BelievesPlayerSincere}, Threat={FeelsThreatened}, CtrlSlip={FeelsControlSlipping}, AuthChal={IsAuthorityChallenged}, Conflicted={IsConflicted}");
            _currentStance = nextStance;
        }
    }

    /// <summary>
    /// Checks in priority order: a failure in either strategy gives a negative reaction, then a
    /// success in either gives a reaction based on beliefs and emotion, and only when neither
    /// applies does the current stance decide.
    /// </summary>
    string DetermineReactionTrigger(StrategyOutcome vOutcome, StrategyOutcome dOutcome) 
    {
        // Snapshots the emotion and stance name once, so that every branch compares against the
        // same values.
        float cachedEmotionalState = this.currentEmotionalState; 
        string cachedStanceName = _currentStance?.stanceName ?? "None";
        string justification = "Fallback"; 

        // Failure wins over success: a SUCCESS violence outcome paired with a FAILURE dramatic
        // outcome still gives a negative reaction.
        if (vOutcome == StrategyOutcome.FAILURE || dOutcome == StrategyOutcome.FAILURE)
        {
            justification = "Failure detected";
            LastReactionJustification = justification;
            Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Negative Reaction");
            return ChooseNegativeReaction();
        }

        if (vOutcome == StrategyOutcome.SUCCESS || dOutcome == StrategyOutcome.SUCCESS) 
        {
            // Even after a success, a character that feels threatened and also feels challenged or
            // out of control does not react positively.
            if (FeelsThreatened && (IsAuthorityChallenged || FeelsControlSlipping)) {
                 justification = "Success BUT internal state override";
                 LastReactionJustification = justification;
                 Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Neutral/Conflicted Reaction");
                 return IsConflicted && !string.IsNullOrEmpty(vulnerableReactionTrigger) ? vulnerableReactionTrigger : ChooseNeutralReaction();
            }
            // A success with emotion below 0.25 and a sincere player gives a positive reaction; a
            // calm but distrusting character falls through to the later checks.
            if (cachedEmotionalState < 0.25f && BelievesPlayerSincere) { 
                 justification = "Success, Low Emotion, Sincere";
                 LastReactionJustification = justification;
                 Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Positive Reaction");
                return ChoosePositiveReaction();
            }
            // Values in the 0.25 to 0.75 range, and calm but distrusting cases, end in the
            // positive fallback below.
            if (cachedEmotionalState > 0.75f) { 
                 justification = "Success, High Emotion";
                 LastReactionJustification = justification;
                 Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Neutral Reaction");
                return ChooseNeutralReaction(); 
            }
            justification = "Success, Moderate State"; 
            LastReactionJustification = justification;
            Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Positive Reaction");
            return ChoosePositiveReaction();
        }
        else // Neutral outcome, check character state more deeply
        {
            // A C# string switch compares case-sensitively; a null stance becomes "None" and takes
            // the default branch.
            switch (cachedStanceName)
            {
                case "Vulnerable":
                    justification = "Neutral Outcome, Vulnerable Stance";
                    LastReactionJustification = justification;
                    // A trusting, unthreatened Vulnerable character with emotion below 0.5 shows
                    // the vulnerable trigger, or a positive one if that trigger is empty.
                    if (BelievesPlayerSincere && !FeelsThreatened && cachedEmotionalState < 0.5f)
                    {
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} (Trusting) -> Vulnerable/Positive Reaction");
                        return !string.IsNullOrEmpty(vulnerableReactionTrigger) ? vulnerableReactionTrigger : ChoosePositiveReaction();
                    }
                    Debug.Log($"'{characterName}' Reaction Choice: {justification} (Distrust/Agitated) -> Neutral Reaction");
                    return ChooseNeutralReaction(); 
                case "Defensive":
                case "AssertingControl":
                    justification = $"Neutral Outcome, Stance={cachedStanceName}";
                    LastReactionJustification = justification;
                    // Defensive and AssertingControl react negatively to a threat, to a challenge
                    // to authority, or to emotion above 0.7; otherwise they react neutrally.
                    if (FeelsThreatened || IsAuthorityChallenged || cachedEmotionalState > 0.7f)
                    {
                        Debug.Log($"'{characterName}' Reaction Choice: {justification}, Negative Internal -> Negative Reaction");
                        return ChooseNegativeReaction();
                    }
                    Debug.Log($"'{characterName}' Reaction Choice: {justification}, Calm -> Neutral Reaction");
                    return ChooseNeutralReaction(); 
                default: // Default or other stances
                    // The checks run in priority order: threat or challenge, then distrust, then
                    // conflict, and only then the emotion bands.
                    if (FeelsThreatened || IsAuthorityChallenged) {
                        justification = "Neutral Outcome, FeelsThreatened/AuthorityChallenged";
                        LastReactionJustification = justification;
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Negative Reaction");
                        return ChooseNegativeReaction();
                    }
                    if (!BelievesPlayerSincere) {
                        justification = "Neutral Outcome, Not Believing Sincere";
                        LastReactionJustification = justification;
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Neutral Reaction");
                        return ChooseNeutralReaction();
                    }
                    if (IsConflicted) { 
                        justification = "Neutral Outcome, Conflicted state";
                        LastReactionJustification = justification;
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Vulnerable/Neutral Reaction");
                        return !string.IsNullOrEmpty(vulnerableReactionTrigger) ? vulnerableReactionTrigger : ChooseNeutralReaction();
                    }

                    // Emotion above 0.65 is neutral and below 0.35 is positive; for example, 0.5
                    // reaches the final neutral return.
                    if (cachedEmotionalState > 0.65f) {
                        justification = "Fallback, High Emotion"; 
                        LastReactionJustification = justification;
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Neutral Reaction");
                        return ChooseNeutralReaction();
                    }
                    if (cachedEmotionalState < 0.35f) { 
                        justification = "Fallback, Low Emotion"; 
                        LastReactionJustification = justification;
                        Debug.Log($"'{characterName}' Reaction Choice: {justification} -> Positive Reaction");
                        return ChoosePositiveReaction();
                    }
                    // This path does not assign LastReactionJustification, so it keeps whatever
                    // value an earlier call left.
                    Debug.Log($"'{characterName}' Reaction Choice: {justification} (Moderate Emotion Fallback) -> Neutral Reaction");
                    return ChooseNeutralReaction(); 
            }
        }
    }

    // Helper to check conditions using implemented assumptions
    bool IsConditionMet(ApplyCondition condition, LLMOutput output = null, float? emotionForCheck = null, Dictionary<string, bool> workingValues = null)
    {
        // An explicit emotion overrides the committed value; the emotion modifier pass uses this
        // to test the running value.
        float currentCheckEmotion = emotionForCheck ?? this.currentEmotionalState;
        bool useWorkingValues = workingValues != null;

        // Local helper to get boolean assumption value, checking workingValues first if provided
        bool GetCondAssumption(string name) {
            // When working values are given, they take priority and names missing from them fall
            // back to the committed properties; without working values, only committed properties
            // are read.
            return useWorkingValues ? workingValues.GetValueOrDefault(name, GetAssumptionValue(name)) : GetAssumptionValue(name);
        }

        // Any condition not handled below is treated as false, and a warning is logged on each
        // evaluation.
        switch (condition)
        {
            case ApplyCondition.Always: return true;
            case ApplyCondition.IfEmotionHigh: return currentCheckEmotion > 0.7f;
            case ApplyCondition.IfEmotionLow: return currentCheckEmotion < 0.3f;

            case ApplyCondition.IfControlSlipping:
                return GetCondAssumption("FeelsControlSlipping");

            case ApplyCondition.IfAuthorityChallenged:
                return GetCondAssumption("IsAuthorityChallenged");

            case ApplyCondition.IfThreatened: 
                return GetCondAssumption("FeelsThreatened");
            
            case ApplyCondition.IfConflicted:
                return GetCondAssumption("IsConflicted");

            default:
                Debug.LogWarning($"'{characterName}': ApplyCondition '{condition}' not fully implemented in IsConditionMet or requires outcome data.");
                return false; 
        }
    }

    /// <summary>
    /// Helper to apply a single boolean modifier rule safely.
    /// </summary>
    void ApplySingleAssumptionModifier(AssumptionModifier modifier, Dictionary<string, bool> values)
    {
        // Get target assumption name from the modifier
        string targetName = modifier.targetAssumptionName;
        
        // Get current value from temporary dictionary
        if (!values.ContainsKey(targetName)) return;
        // Bias modifiers need the value from before the change so they can act only when the
        // belief currently has the opposite value.
        bool currentValue = values[targetName];

        // Apply modifier based on type
        switch (modifier.type)
        {
            case ModifierType.SetTrue:
                values[targetName] = true;
                break;
                
            case ModifierType.SetFalse:
                values[targetName] = false;
                break;
                
            case ModifierType.BiasTowardsTrue:
                // The chance of a flip equals biasStrength; for example, 0.3 flips a false belief
                // to true about 30% of the time, and 0 never flips it.
                if (!currentValue && UnityEngine.Random.value < modifier.biasStrength)
                    values[targetName] = true;
                break;
                
            case ModifierType.BiasTowardsFalse:
                if (currentValue && UnityEngine.Random.value < modifier.biasStrength)
                    values[targetName] = false;
                break;
        }
    }

    /// <summary>
    /// Uses small margins instead of exact bounds: emotion at or below 0.01 latches Calm, and at or
    /// above 0.99 latches Agitated.
    /// </summary>
    void CheckForTerminalState() { 
        if (HasReachedTerminalState) return; 

        if (currentEmotionalState <= 0.01f) {
             HasReachedTerminalState = true;
             ReachedTerminalState = TerminalStateType.Calm;
             Debug.Log($"--- {characterName} reached CALM terminal state (Emotion: {currentEmotionalState:F2}). ---");
         } else if (currentEmotionalState >= 0.99f) {
             HasReachedTerminalState = true;
             ReachedTerminalState = TerminalStateType.Agitated;
             Debug.Log($"--- {characterName} reached AGITATED terminal state (Emotion: {currentEmotionalState:F2}). ---");
         } 
     }
    
    string ChoosePositiveReaction() {
        // The int overload of Random.Range excludes its upper bound, so every index of the list is
        // equally likely and the index stays in range.
        return positiveReactionTriggers.Count > 0 ? positiveReactionTriggers[UnityEngine.Random.Range(0, positiveReactionTriggers.Count)] : (neutralReactionTrigger ?? string.Empty);
    }
    string ChooseNegativeReaction() {
        return negativeReactionTriggers.Count > 0 ? negativeReactionTriggers[UnityEngine.Random.Range(0, negativeReactionTriggers.Count)] : (neutralReactionTrigger ?? string.Empty);
    }
    string ChooseNeutralReaction() {
        return neutralReactionTrigger ?? string.Empty;
    }

    // Explicit setter for currentEmotionalState for TopicalDialogue bypass
    public void SetEmotionalState(float newStateValue)
    {
        // Only clamps and logs. It runs no terminal check and no stance update, and the next
        // interaction replaces the value with its base emotion, although the assumption modifiers
        // of that next interaction still test this value.
        currentEmotionalState = Mathf.Clamp01(newStateValue);
        LogCurrentState("Emotional State Manually Set Via Topical Dialogue Bypass: ");
    }

    void LogCurrentState(string prefix = "State Updated: ")
    {
        string stanceName = _currentStance?.stanceName ?? "None";
        // Builds its output from the getters so that every belief is shown; before Awake it shows
        // none.
        IEnumerable<string> assumptionStrings = assumptionGetters == null
            ? new List<string>()
            : assumptionGetters.Keys.Select(key => $"{key}={GetAssumptionValue(key)}");
        Debug.Log($"{prefix}Stance={stanceName}, Emotion={currentEmotionalState:F2}, Assumptions=[{string.Join(", ", assumptionStrings)}], NextReaction={LastDeterminedReactionTrigger}", this);
    }

    void LogWorkingAssumptions(string prefix) {
        if (workingAssumptionValues == null || workingAssumptionValues.Count == 0) {
            Debug.Log($"'{characterName}': {prefix} No working assumptions to log or dictionary is empty.");
            return;
        }
        string values = string.Join(", ", workingAssumptionValues.Select(kvp => $"{kvp.Key}={kvp.Value}"));
        Debug.Log($"'{characterName}': {prefix}[{values}]");
    }

    /// <summary>
    /// Returns a new dictionary with case-sensitive keys on each call; callers may change it
    /// without affecting the component.
    /// </summary>
    public Dictionary<string, bool> GetCurrentAssumptionsSnapshot()
    {
        Dictionary<string, bool> snapshot = new Dictionary<string, bool>
        {
            { "BelievesPlayerSincere", BelievesPlayerSincere },
            { "FeelsControlSlipping", FeelsControlSlipping },
            { "IsAuthorityChallenged", IsAuthorityChallenged },
            { "FeelsThreatened", FeelsThreatened },
            { "IsConflicted", IsConflicted }
        };
        return snapshot;
    }
}
