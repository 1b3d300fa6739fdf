/*
 * Keeps a pool of UICard objects made from one prefab. Initialise builds poolSize inactive cards.
 * RequestCard hands out a free card, or makes a new one when AutoResize is on, and resets it and
 * binds it to a PlayerCard. ReleaseCard hides the card and makes it free again. _instances holds
 * every card ever created, so DestroyAll can reach them all.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICardPool {

  public bool AutoResize {
    get;
    set;
  }

  private List<UICard> _instances = new List<UICard>();
  private List<UICard> _availableInstances = new List<UICard>();

  private int _poolSize;
  private GameObject _prefab;

  public void Initialise(GameObject prefab, Transform poolTransform, int poolSize = 5) {
    // Re-initialising destroys the earlier cards first, so they are not left alive and untracked
    // alongside the new ones.
    if (_instances.Count > 0) {
      DestroyAll();
    }

    _poolSize = poolSize;
    _prefab = prefab;
    for (int i = 0; i < _poolSize; i++) {
      GameObject instance = Utils.InstantiateUI(prefab, "UICard", poolTransform);
      UICard ui_card = instance.GetComponent<UICard>();
      _instances.Add(ui_card);
      _availableInstances.Add(ui_card);
      instance.SetActive(false);
    }
  }

  public UICard RequestCard(PlayerCard cardData, Transform parentTransform = null) {
    // With AutoResize off, an empty pool returns null, so callers must handle null.
    if (!AutoResize && _availableInstances.Count == 0) {
      return null;
    }

    UICard card;
    if (_availableInstances.Count > 0) {
      card = _availableInstances[0];
      _availableInstances.Remove(card);
    }
    else {
      card = Utils.InstantiateUI(_prefab, "UICard", null).GetComponent<UICard>();
      _instances.Add(card);
    }
    card.ResetAesthetics();
    card.SetCard(cardData);
    card.gameObject.transform.SetParent(parentTransform, false);
    card.gameObject.SetActive(true);
    return card;
  }

  public void ReleaseCard(UICard card, bool shouldDeactivate = true) {
    // With shouldDeactivate false, the card is neither hidden nor returned to the free list.
    if (shouldDeactivate) {
      card.ResetAesthetics();
      card.gameObject.SetActive(false);
      _availableInstances.Add(card);
    }
  }

  public void DestroyAll() {
    foreach (UICard card in _instances) {
      Object.Destroy(card.gameObject);
    }
    _instances.Clear();
    _availableInstances.Clear();
  }

  public void OnDestroy() {
    DestroyAll();
  }
}
