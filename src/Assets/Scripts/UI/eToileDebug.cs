// eToile's logging wrapper, named by MenuButtonInventoryItem's `using Debug = eToile.Debug;`.
namespace eToile
{
    public static class Debug
    {
    }
}
