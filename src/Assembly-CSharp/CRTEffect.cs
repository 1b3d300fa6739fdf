// The game's screen effects of the options and pause menus: the CRT overlay and the pause
// background material holders (visual only; nothing is drawn here).
using UnityEngine;

public class CRTEffect : MonoBehaviour
{
}

public class MaterialHelper : MonoBehaviour
{
}
