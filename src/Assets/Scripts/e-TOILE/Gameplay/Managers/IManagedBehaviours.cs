// The callbacks UpdateManager drives for the behaviours subscribed to it.
public interface IManagedUpdateBehaviour
{
    void OnUpdate(float deltaTime);
}

public interface IManagedFixedUpdateBehaviour
{
    void OnFixedUpdate(float fixedDeltaTime);
}

public interface IManagedLateUpdateBehaviour
{
    void OnLateUpdate();
}
