/*
 * Collects active tips from each database in array order and wraps each one as a UI tip. Each
 * database's tips are shuffled, but only within that database's block of the result.
 */
using System.Collections.Generic;
using UnityEngine;

public class TipsManager : MonoBehaviour
{
    public TipDatabase[] data;

    public List<UITipsWindow.UITip> GetTips()
    {
        List<UITipsWindow.UITip> returnList = new List<UITipsWindow.UITip>();

        for(int i = 0; i < data.Length; ++i)
        {
            List<Tip> tempTipList = data[i].GetActiveTips(true);
            for(int j = 0; j < tempTipList.Count; ++j)
            {
                returnList.Add(new UITipsWindow.UITip(tempTipList[j]));
            }
        }
        return returnList;
    }
}
