// A scene reference kept by name in level and location data.
using System;

[Serializable]
public class SceneField
{
    public string SceneName;
}
