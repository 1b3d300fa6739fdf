/*
 * A MenuScreen subclass that adds nothing of its own. Its Start and Update bodies are empty, so
 * all behaviour comes from the base class.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class MenuScreenStore : MenuScreen
{
	
	void Start()
	{
        
	}

	void Update()
	{
        

    }
}
