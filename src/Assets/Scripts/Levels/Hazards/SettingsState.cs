// The menu state in which no menu screen is up (plain gameplay).
public static class SettingsState
{
    public const MainMenu.State Unspecified = MainMenu.State.None;
}
