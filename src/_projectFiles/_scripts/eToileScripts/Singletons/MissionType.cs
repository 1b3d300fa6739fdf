// The mission kind that has its own music controllers: the main-quest missions.
public static class MissionType
{
    public const MissionData.MissionType Default = MissionData.MissionType.MainQuest;
}
