using UnityEngine;

/// <summary>
/// Game rule values, read through the singleton instance. AddCard checks maxCardsPerDeck.
/// </summary>
public class CardDeckRules : Singleton<CardDeckRules>
{
    /// <summary>
    /// Max number of cards that we can fit to our decks. This is the game rule. 
    /// </summary>
    public int maxCardsPerDeck = 12; 

    /// <summary>
    /// How many cards does player have available in the current round.
    /// </summary>
    public int handSize = 2;

		/// <summary>
		/// Each time the player shuffles the hands of cards, this how long it takes.
		/// </summary>
    public float shuffleTime = 0.1f;

    /// <summary>
    /// This is the "Singleton"
    /// </summary>
    protected CardDeckRules()
    {

    }
}
