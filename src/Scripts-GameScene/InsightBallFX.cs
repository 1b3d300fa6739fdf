/*
 * Colours an insight ball's renderers for an actor. SetActor writes a tint and a fixed noise
 * multiplier of 52 into each renderer's property block. The tint is the actor's ball colour in
 * Normal mode, or emptyColor in Empty mode. A debugActor, if set, is applied at Start.
 */
using UnityEngine;

public class InsightBallFX : MonoBehaviour
{
	public enum BallMode
	{
		Normal = 0,
		Empty = 1,
	}

	public ActorData debugActor;
	ActorData _currentActor;

	//renderers
	public Renderer[] renderers;

	MaterialPropertyBlock _propBlock;

	/// <summary>
	/// Property IDs are resolved once per instance, so the per-renderer writes skip string lookups.
	/// </summary>
	int _matColorID = Shader.PropertyToID("_Tint");
	int _matNoiseMultID = Shader.PropertyToID("_NoiseMult");
	int _matSphereColorMultID = Shader.PropertyToID("_Color");

	public BallMode ballMode;
	[ColorUsage(showAlpha: false, hdr:true)]
	public Color emptyColor = Color.grey;

    private void Start()
    {
		if(debugActor)
			SetActor(debugActor);
    }

    public void SetActor(ActorData actor)
	{
		_currentActor = actor;

        float noiseMult = 52f;
        Color tintColor = actor.insightBallColor;
        if (ballMode == BallMode.Empty)
        {
            tintColor = emptyColor; 
        }

        // One block is reused for every renderer and reloaded from each renderer before writing,
        // so each renderer keeps its own other values.
        if (_propBlock == null)
		{
			_propBlock = new MaterialPropertyBlock();
		}

		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].GetPropertyBlock(_propBlock);

			_propBlock.SetColor(_matColorID, tintColor);
			_propBlock.SetFloat(_matNoiseMultID, noiseMult);

			renderers[i].SetPropertyBlock(_propBlock);
		}
    }
}
