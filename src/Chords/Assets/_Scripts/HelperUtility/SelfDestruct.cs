/*
 * Destroys its game object selfdestruct_in seconds after Start; zero keeps it.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
	public float selfdestruct_in = 4;
    private void Start()
    {
		if (selfdestruct_in != 0)
		{
			Destroy(this.gameObject, selfdestruct_in);
		}
    }
}
