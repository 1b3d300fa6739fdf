// Whether the player is in the mech (cards and boost) or on foot.
public enum PlayerMode
{
    Human,
    Mech
}
