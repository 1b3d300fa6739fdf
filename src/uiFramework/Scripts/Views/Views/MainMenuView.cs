/*
 * Passes Unity's select event on this object to a serializable UnityEvent, so listeners set in the
 * Inspector run whenever the object becomes selected, including through keyboard or gamepad
 * navigation.
 */
using System;
using UI;
using UI.Animations;
using UI.BaseTypes;
using UI.Extensions;
using UI.Services;
using UI.Strategies;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ItemSelectScroller : MonoBehaviour, ISelectHandler
    {
        public OnSelectEvent OnSelectEvent;
        public void OnSelect(BaseEventData eventData)
        {
            OnSelectEvent.Invoke(eventData);
        }
    }

    [Serializable]
    public class OnSelectEvent : UnityEngine.Events.UnityEvent<BaseEventData>
    {
    }
}
