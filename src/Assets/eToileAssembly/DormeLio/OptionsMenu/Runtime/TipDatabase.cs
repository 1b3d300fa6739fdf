/*
 * Asset that stores tips and returns those whose conditions all pass, optionally shuffled. A tip
 * with no conditions always passes, because Tip.Evaluate only returns false on a failing
 * condition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu]
[Serializable]
public class TipDatabase : ScriptableObject
{
    public Tip[] tips;

    public List<Tip> GetActiveTips(bool randomOrder)
    {
        List<Tip> activeTips = new List<Tip>();
        for (int i = 0; i < tips.Length; i++)
        {
            if (tips[i].Evaluate())
            {
                activeTips.Add(tips[i]);
            }
        }

        if (randomOrder)
            activeTips.Shuffle();

        return activeTips;
    }
}
