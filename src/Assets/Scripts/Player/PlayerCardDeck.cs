/*
 * Initialize takes the sidearm from save data, or KATANA when there is none, and fills the hand
 * from deckData up to HAND_SIZE. AddCard either stacks a duplicate or puts a new card at the front
 * and pushes the rearmost non-sidearm card back onto the draw pile. OnPlayedCard removes an
 * emptied card and draws into its slot. OnCardRemoved reports each removal, with true only when
 * the card went back to the draw pile.
 */
using System.Collections.Generic;

// The cards the player holds: the hand (index 0 is the card in use, the sidearm stays in it),
// and the draw pile that takes the cards the hand has no room for.
public class PlayerCardDeck
{
    public class AddCardInfo
    {
        public PlayerCard _playerCard;
        public bool _isDuplicate;
    }

    public const int HAND_SIZE = 3;

    public List<PlayerCardData> deckData;
    public event System.Action<PlayerCard, bool> OnCardRemoved;

    private readonly List<PlayerCard> _hand = new List<PlayerCard>();
    private readonly List<PlayerCard> _deck = new List<PlayerCard>();
    private PlayerCard _sidearm;

    public void Initialize()
    {
        _hand.Clear();
        _deck.Clear();

        string sidearmID = GameDataManager.saveData != null ? GameDataManager.saveData.currentSidearm : "KATANA";
        PlayerCardData sidearm = Singleton<Game>.Instance.GetGameData().GetCard(sidearmID);
        if (sidearm != null)
        {
            _sidearm = CreateCard(sidearm, -1);
            _hand.Add(_sidearm);
        }

        if (deckData != null)
        {
            for (int i = 0; i < deckData.Count; i++)
            {
                _deck.Add(CreateCard(deckData[i], -1));
            }
            // Draw inserts each card at index 0, so with deck [A, B] and hand [S] the hand becomes
            // [B, A, S], with the sidearm last.
            Draw(HAND_SIZE - _hand.Count, 0);
        }

        if (RM.ui != null)
        {
            RM.ui.SetupUICards(this);
        }
    }

    private static PlayerCard CreateCard(PlayerCardData data, int overrideAmmo)
    {
        PlayerCard card = new PlayerCard();
        card.data = data;
        card.Initialize(overrideAmmo);
        return card;
    }

    private void Draw(int count, int insertIndex)
    {
        // Stops at count, at an empty draw pile, or at a full hand, whichever comes first.
        for (int i = 0; i < count && _deck.Count > 0 && _hand.Count < HAND_SIZE; i++)
        {
            PlayerCard card = _deck[0];
            _deck.RemoveAt(0);
            // An index beyond the hand appends instead of throwing.
            _hand.Insert(System.Math.Min(insertIndex, _hand.Count), card);
        }
    }

    public AddCardInfo AddCard(PlayerCardData data, int overrideAmmo = -1)
    {
        AddCardInfo info = new AddCardInfo();
        // Duplicates are matched by data reference in the hand only; a copy in the draw pile is
        // not found, so it gets a second card.
        PlayerCard existing = _hand.Find(c => c.data == data);
        if (existing != null)
        {
            existing.rank++;
            // Example: a clip of 6 with no override adds 6 ammo and raises the rank by one.
            existing.currentAmmo += overrideAmmo > 0 ? overrideAmmo : data.clipSize;
            _hand.Remove(existing);
            _hand.Insert(0, existing);
            info._isDuplicate = true;
            return info;
        }

        PlayerCard card = CreateCard(data, overrideAmmo);
        _hand.Insert(0, card);
        if (_hand.Count > HAND_SIZE)
        {
            // The new card at index 0 is never the sidearm, so a non-sidearm card is always found;
            // the one nearest the back goes to the top of the draw pile.
            int index = _hand.FindLastIndex(c => c != _sidearm);
            PlayerCard moved = _hand[index];
            _hand.RemoveAt(index);
            _deck.Insert(0, moved);
            OnCardRemoved?.Invoke(moved, true);
        }
        info._playerCard = card;
        return info;
    }

    public bool CycleHand(int direction)
    {
        if (_hand.Count <= 1)
        {
            return false;
        }
        // Normalizes any direction to 0 up to count - 1 left rotations: -1 with three cards gives
        // two, the same as one step right.
        int steps = ((direction % _hand.Count) + _hand.Count) % _hand.Count;
        for (int i = 0; i < steps; i++)
        {
            PlayerCard first = _hand[0];
            _hand.RemoveAt(0);
            _hand.Add(first);
        }
        return true;
    }

    public bool OnPlayedCard(int handIndex, int drawCount = 1, bool force = false)
    {
        if (handIndex < 0 || handIndex >= _hand.Count)
        {
            // An out-of-range index changes nothing and only reports whether the hand holds cards.
            return _hand.Count > 0;
        }
        PlayerCard card = _hand[handIndex];
        // A card with ammo left stays unless force is set.
        if (!force && card.currentAmmo > 0)
        {
            return true;
        }
        _hand.RemoveAt(handIndex);
        if (card == _sidearm)
        {
            _sidearm = null;
        }
        OnCardRemoved?.Invoke(card, false);
        // Drawn cards fill the slot the played card left.
        Draw(drawCount, handIndex);
        return _hand.Count > 0;
    }

    public void DiscardAllCards(bool discardSidearm)
    {
        List<PlayerCard> removed = new List<PlayerCard>();
        // Iterating backwards keeps RemoveAt from skipping the next card.
        for (int i = _hand.Count - 1; i >= 0; i--)
        {
            if (_hand[i] != _sidearm || discardSidearm)
            {
                removed.Add(_hand[i]);
                _hand.RemoveAt(i);
            }
        }
        removed.AddRange(_deck);
        _deck.Clear();
        if (discardSidearm)
        {
            _sidearm = null;
        }
        // Events fire only after the hand and draw pile are already updated.
        for (int i = 0; i < removed.Count; i++)
        {
            OnCardRemoved?.Invoke(removed[i], false);
        }
    }

    public PlayerCard GetCardInHand(int index)
    {
        return index >= 0 && index < _hand.Count ? _hand[index] : null;
    }

    public List<PlayerCard> GetCurrentHand()
    {
        // Returns the live list, so changes by callers alter the hand itself.
        return _hand;
    }

    public List<PlayerCard> GetCurrentDeck()
    {
        return _deck;
    }

    public PlayerCard[] GetFixedDeck()
    {
        // A new array, hand first and then draw pile, that callers can change freely.
        List<PlayerCard> all = new List<PlayerCard>(_hand);
        all.AddRange(_deck);
        return all.ToArray();
    }

    public int GetHandCount()
    {
        return _hand.Count;
    }
}
