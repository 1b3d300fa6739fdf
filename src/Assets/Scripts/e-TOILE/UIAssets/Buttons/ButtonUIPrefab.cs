/*
 * Wraps a button so clicks invoke the replaceable OnButtonClicked action, and sets its label from
 * a localisation key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ButtonUIPrefab : MonoBehaviour
{
    [SerializeField] Button _button;
    public Selectable SelectableItem {get {return _button;}}

    [SerializeField] TorvaBexLocalizedText _titleText;

    public Action OnButtonClicked;

    private void Start() {
        // The listener calls OnButtonPressed, which reads OnButtonClicked at click time, so the
        // action can be assigned or replaced after Start; a null action is ignored.
        _button.onClick.AddListener(() => OnButtonPressed());
    }

    private void OnButtonPressed()
    {
        if(OnButtonClicked != null) OnButtonClicked();
    }

    public void SetLocalisationKey(string key)
    {
        _titleText.SetKey(key);
    }
}
