// The game's platform and story progress values that GameData reports.
public enum Platform
{
    STEAM
}

public enum StoryStatus
{
    None,
    NoMission,
    MissionInProgress,
    MissionComplete,
    CampaignComplete
}
