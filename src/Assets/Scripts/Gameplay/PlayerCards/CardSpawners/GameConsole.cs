// The developer console that runs the GS commands: while it is open, gameplay input is held back.
using UnityEngine;

public class GameConsole : MonoBehaviour
{
    static bool _isOpen;

    public static void CloseConsole()
    {
        _isOpen = false;
        RM.acceptInputConsole = true;
    }

    public static bool GetIsConsoleOpen()
    {
        return _isOpen;
    }
}
