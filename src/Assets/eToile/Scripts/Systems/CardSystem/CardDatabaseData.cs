/*
 * Asset type holding the card array that CardDatabase loads and reads.
 */
using UnityEngine;

[CreateAssetMenu]
public class CardDatabaseData : ScriptableObject
{
    public PlayerCardData[] cards;
}
