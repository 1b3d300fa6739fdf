// Stand-in for Amplify Occlusion's camera effect: the game only switches it on and off; nothing is drawn.
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
}
