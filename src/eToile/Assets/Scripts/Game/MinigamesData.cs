// Settings a level shares with its minigames; the level only holds them.
[System.Serializable]
public class MinigamesData
{
}
