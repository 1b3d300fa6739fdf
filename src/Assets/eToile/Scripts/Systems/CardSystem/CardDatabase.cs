using System;
using System.Collections.Generic;
using UnityEngine;

public class CardDatabase : Singleton<CardDatabase>
{
    CardDatabaseData dbData;

    /// <summary>
    /// Initial no of Cards contained in a cards database.
    /// </summary>
    public Dictionary<PlayerCardData, int> db;

    /// <summary>
    /// List of decks.
    /// </summary>
    List<PlayerCardDeck> decks = new List<PlayerCardDeck>();

    /// <summary>
    /// This is the "Singleton"
    /// </summary>
    protected CardDatabase()
    {

    }


    /// <summary>
    /// Loads the asset named "CardDatabase" from Resources. Each card gets 0, 1 or 2 copies, since
    /// the upper bound is exclusive. Dictionary.Add throws if a card is listed twice.
    /// </summary>
    public void Initialize()
    {
        dbData = (CardDatabaseData)Resources.Load("CardDatabase", typeof(CardDatabaseData));

        db = new Dictionary<PlayerCardData, int>();
        for (int i = 0; i < dbData.cards.Length; i++)
        {
            db.Add(dbData.cards[i], UnityEngine.Random.Range(0,3)); // assign copies of cards(for quantity) to database.
        }
    }

		/// <summary>
		/// Creates three dummy decks filled with random cards.
		/// </summary>
    public void CreateDummyData()
    {
        // Each call adds three more decks to the ones already there. These cards are added
        // directly, without AddCard's count and size checks.
        for (int i = 0; i < 3; i++)            // total of 3 decks
        {
            PlayerCardDeck deck = CreateNewDeck(); // create a new deck.
            // we want to fill the decks with cards, based on random roll.
            deck.deckData = new List<PlayerCardData>();
            for (int k = 0; k < dbData.cards.Length; k++) // fill the decks randomly with cards.
            {
                if (Utils.GetRandomSignInt() > 0)
                {
                    deck.deckData.Add(dbData.cards[k]); // add the card to the deck.
                }
            }
        }
    }



    /// <summary>
    /// Creates and empty instance of a new deck.
    /// Decks are the structs of card pointers the player can select before the encounter.
    /// </summary>
    /// <returns>A deck.</returns>
    public PlayerCardDeck CreateNewDeck()
    {
        PlayerCardDeck newDeck = new PlayerCardDeck();
        decks.Add(newDeck);
        return newDeck;
    }


		/// <summary>
		/// Gets a deck specified by index.
		/// </summary>
		/// <returns>The deck.</returns>
		/// <param name="index">Index.</param>
    public PlayerCardDeck GetDeck(int index)
    {
        return decks[index];
    }

		/// <summary>
		/// Gets the number of decks in the collection.
		/// </summary>
		/// <returns>The deck count.</returns>
    public int GetDeckCount()
    {
        return decks.Count;
    }

		/// <summary>
		/// Returns the card DB as adjusted by the cound of the cards in the specified deck.
		/// </summary>
		/// <returns>The adjusted deck D.</returns>
		/// <param name="deckIndex">Deck index.</param>
    public Dictionary<PlayerCardData, int> GetAdjustedDeckDB(int deckIndex)
    {
        // Works on a copy, so db itself is never changed. For example, 2 copies of a card with 3
        // in the deck go 2, 1, 0, 0, because the clamp holds at zero. A deck card missing from db
        // throws.
        Dictionary<PlayerCardData, int> db2 = new Dictionary<PlayerCardData, int>(db);
        for (int i = 0; i < decks[deckIndex].deckData.Count; i++)
        {
            db2[decks[deckIndex].deckData[i]] -= 1; // reduce the DB count of cards we are adding to deck.
            db2[decks[deckIndex].deckData[i]] = Mathf.Max(0, db2[decks[deckIndex].deckData[i]]);
        }
        return db2;
    }


		/// <summary>
		/// Adds a card to the selected deck.
		/// </summary>
		/// <returns><c>true</c>, if card was added, <c>false</c> if there is no space remaining.</returns>
		/// <param name="deck">Deck.</param>
		/// <param name="card">Card.</param>
    public bool AddCard(int deck, PlayerCardData card)
    {
        if (GetAdjustedDeckDB(deck)[card] > 0) // make sure that we have enough cards to fill up the deck.
        {
            // With the limit at 12, a deck holding 12 cards rejects the 13th.
            if (decks[deck].deckData.Count + 1 > Singleton<CardDeckRules>.Instance.maxCardsPerDeck) // quantity per deck.
            {
                return false; // we reach our limit.
            }
            decks[deck].deckData.Add(card);
            return true;
        }
        else
        {
            Debug.LogError("No cards of that type left in DB");
        }
        return false;
    }

		/// <summary>
		/// Removes a card from the selected deck.
		/// </summary>
		/// <param name="deck">Deck.</param>
		/// <param name="card">Card.</param>
    public void RemoveCard(int deck, PlayerCardData card)
    {
        // List.Remove takes out only the first matching copy.
        if (decks[deck].deckData.Contains(card))
        {
            decks[deck].deckData.Remove(card);
            return;
        }
        else
        {
            Debug.LogError("No cards like that in deck");
        }

    }
}
