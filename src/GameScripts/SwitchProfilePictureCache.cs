/*
 * Declares an empty class with no state and no behavior.
 */
using UnityEngine;
using Steamworks;

public class SwitchProfilePictureCache
{
}
