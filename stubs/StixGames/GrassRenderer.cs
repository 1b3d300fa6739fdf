// Stand-in for Stix Games' grass shader renderer component: the game only checks whether an object has one.
using UnityEngine;

namespace StixGames.GrassShader
{
    public class GrassRenderer : MonoBehaviour
    {
    }
}
