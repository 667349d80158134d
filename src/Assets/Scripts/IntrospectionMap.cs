/*
 * Holds an inspector-edited list of key-to-fragment mappings and, when the asset is enabled,
 * indexes them in a dictionary so TryGetFragments can find a key without scanning the list. The
 * lookup returns false when the key is missing or the index has not been built yet.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defines the data structures for our thought system and a ScriptableObject
/// to store all thought content and mappings.
/// </summary>
[System.Serializable]
public class MentalMapping
{
    public string key;
    public List<MentalFragment> fragments;
}

[CreateAssetMenu(fileName = "NewIntrospectionMap", menuName = "Stay Thy Blade/Introspection Map")]
public class IntrospectionMap : ScriptableObject
{
    public List<MentalMapping> mappings;

    private Dictionary<string, List<MentalFragment>> _mapCache;

    private void OnEnable()
    {
        _mapCache = new Dictionary<string, List<MentalFragment>>();
        foreach (var mapping in mappings)
        {
            // When two mappings share a key, only the first one in list order is cached, and later
            // duplicates are ignored.
            if (!_mapCache.ContainsKey(mapping.key))
            {
                _mapCache.Add(mapping.key, mapping.fragments);
            }
        }
    }

    public bool TryGetFragments(string key, out List<MentalFragment> fragments)
    {
        fragments = null;
        if (_mapCache == null || !_mapCache.ContainsKey(key))
        {
            return false;
        }

        fragments = _mapCache[key];
        return true;
    }
}
