// The save file's dictionary: a Dictionary that Newtonsoft.Json writes as a JSON object and reads
// back, and that copies its entries into the game's live dictionaries on load.
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    public SerializableDictionary()
    {
    }

    public SerializableDictionary(IDictionary<TKey, TValue> source) : base(source)
    {
    }

    public void Load(Dictionary<TKey, TValue> target)
    {
        target.Clear();
        foreach (KeyValuePair<TKey, TValue> entry in this)
        {
            target[entry.Key] = entry.Value;
        }
    }
}
