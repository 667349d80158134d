/*
 * Builds a character's current thought list from its VivLiteCharacterState and an
 * IntrospectionMap. GetMentalState adds at most one trait thought, one stance thought and one
 * thought for each of five belief flags. Each thought is picked at random from the fragments
 * stored under a key built from the state, such as trait(name), stance(name), belief(name) or
 * belief(NOT_name). Keys missing from the map add nothing, so the list can be empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the IIntrospectable interface for a Viv-lite character.
/// It gathers data from its various state components and constructs the
/// active thought queue from the introspection map.
/// </summary>
[RequireComponent(typeof(VivLiteCharacterState))]
public class VivLiteIntrospectionProvider : MonoBehaviour, IIntrospectable
{
    [Header("Dependencies")]
    public IntrospectionMap introspectionMap;

    private VivLiteCharacterState _characterState;

    /// <summary>
    /// Beliefs listed here count as positive when true. Every other belief counts as positive when
    /// false.
    /// </summary>
    private static readonly HashSet<string> positiveBeliefs = new HashSet<string>
    {
        "BelievesPlayerSincere"
    };

    void Awake()
    {
        _characterState = GetComponent<VivLiteCharacterState>();
    }

    public List<ActiveThought> GetMentalState()
    {
        var thoughtList = new List<ActiveThought>();
        // Without a map or character state, an empty list is returned rather than null.
        if (introspectionMap == null || _characterState == null) return thoughtList;

        // --- Gather Thoughts by Category ---
        AddTraitThought(thoughtList);
        AddStanceThought(thoughtList);
        AddBeliefThought(thoughtList, "BelievesPlayerSincere", _characterState.BelievesPlayerSincere);
        AddBeliefThought(thoughtList, "FeelsThreatened", _characterState.FeelsThreatened);
        AddBeliefThought(thoughtList, "IsConflicted", _characterState.IsConflicted);
        AddBeliefThought(thoughtList, "FeelsControlSlipping", _characterState.FeelsControlSlipping);
        AddBeliefThought(thoughtList, "IsAuthorityChallenged", _characterState.IsAuthorityChallenged);

        return thoughtList;
    }

    private void AddTraitThought(List<ActiveThought> thoughtList)
    {
        // Fragments from every trait are pooled first, so a trait with more fragments is more
        // likely to supply the single trait thought.
        List<MentalFragment> traitFragments = new List<MentalFragment>();
        foreach (var trait in _characterState.definingTraits)
        {
            if (trait != null && introspectionMap.TryGetFragments($"trait({trait.traitName})", out var fragments))
            {
                traitFragments.AddRange(fragments);
            }
        }
        if (traitFragments.Count > 0)
        {
            var randomFragment = traitFragments[Random.Range(0, traitFragments.Count)];
            thoughtList.Add(new ActiveThought { category = ThoughtCategory.Trait, fragment = randomFragment });
        }
    }

    private void AddStanceThought(List<ActiveThought> thoughtList)
    {
        if (_characterState.CurrentStance != null && introspectionMap.TryGetFragments($"stance({_characterState.CurrentStance.stanceName})", out var stanceFragments) && stanceFragments.Count > 0)
        {
            var randomFragment = stanceFragments[Random.Range(0, stanceFragments.Count)];
            thoughtList.Add(new ActiveThought { category = ThoughtCategory.Stance, fragment = randomFragment });
        }
    }

    private void AddBeliefThought(List<ActiveThought> thoughtList, string beliefName, bool isTrue)
    {
        // For example, FeelsThreatened true gives NegativeBelief under belief(FeelsThreatened),
        // and BelievesPlayerSincere false gives NegativeBelief under
        // belief(NOT_BelievesPlayerSincere).
        ThoughtCategory category = isTrue
            ? (positiveBeliefs.Contains(beliefName) ? ThoughtCategory.PositiveBelief : ThoughtCategory.NegativeBelief)
            : (positiveBeliefs.Contains(beliefName) ? ThoughtCategory.NegativeBelief : ThoughtCategory.PositiveBelief);

        string key = isTrue ? $"belief({beliefName})" : $"belief(NOT_{beliefName})";

        // An empty fragment list is skipped, so Random.Range(0, 0) is never used to index an empty
        // list.
        if (introspectionMap.TryGetFragments(key, out var fragments) && fragments.Count > 0)
        {
            var randomFragment = fragments[Random.Range(0, fragments.Count)];
            thoughtList.Add(new ActiveThought { category = category, fragment = randomFragment });
        }
    }
}
