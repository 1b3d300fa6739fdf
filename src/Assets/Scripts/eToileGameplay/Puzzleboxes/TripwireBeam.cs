/*
 * Drives a tripwire beam's look and sound: it sets colours by tripwire type, scales the beam to a
 * length and places its hit point, slides a barb from origin to end in a loop, and pushes a
 * discharge value into the beam's shaders. Start begins the barb loop and OnDischargeStart ends
 * it, hiding the barb and widening the beam. The spline-following hum is created on the first
 * length change and is then kept on the beam's line.
 */
using System.Collections;
using UnityEngine;

public class TripwireBeam : MonoBehaviour
{
	public Transform transformOrigin;

	public Renderer rendererOrigin;

	public Transform transformBeam;

	public Renderer rendererBeam;

	public Transform transformHitPoint;

	public Renderer rendererHitPoint;

	public Transform transformEnergyFlow;

	public Renderer rendererEnergyFlow;

	public Transform transformBarb;

	public Renderer rendererBarb;

	public Renderer rendererBlast;

	private Material beamMaterial;

	private Material shellMaterial;

	private Material blastMaterial;

	private string _dischargeID = "_DischargeAmount";

	private string _shellColorID = "_ShellColor";

	private string _beamColorID = "_BeamColor";

	private string _blastColorID = "_Color1";

	private string _blastAltColorID = "_Color2";

	/// <summary>
	/// −1 makes the first UpdateBeamLength call differ from the stored value, so the beam is always
	/// laid out once.
	/// </summary>
	private float _beamLength = -1f;

	/// <summary>
	/// −1 makes the first discharge update always apply.
	/// </summary>
	private float _beamDischargeAmount = -1f;

	private const float _beamDischargeWidth = 2.5f;

	/// <summary>
	/// Beam z scale is length / 16. Example: a length of 8 gives a scale of 0.5.
	/// </summary>
	private const float _beamStartLength = 1f / 16f;

	public Color colorBeam;

	public Color colorShell;

	public Color colorBeamPrime;

	public Color colorShellPrime;

	public Color colorBeamBoss;

	public Color colorShellBoss;

	private EnemyTripwire.TripwireType _currentTripwireType;

	private AudioObjectSplineMover _beamSFXMover;

	private const string k_beamAudioID = "TRIPWIRE_BEAM_HUM_LP";

	public float barbAnimateTime = 0.05f;

	private Coroutine _animateBarbRoutine;

	private void Start()
	{
		_animateBarbRoutine = StartCoroutine(AnimateBarb());
	}

	private void InitializeBeamSFXMover()
	{
		// Two hum audio objects are prewarmed before the mover is added.
		AudioObjectSplineMover.PrewarmAudioObjects("TRIPWIRE_BEAM_HUM_LP", 2);
		_beamSFXMover = base.gameObject.AddComponent<AudioObjectSplineMover>();
		_beamSFXMover.AudioID = "TRIPWIRE_BEAM_HUM_LP";
		_beamSFXMover.SetLinePositions(transformOrigin.position, transformHitPoint.position);
	}

	private IEnumerator AnimateBarb()
	{
		float timer = 0f;
		while (true)
		{
			// Travel time grows with length. Example: 0.05 × 20 = 1 s per pass, after which the
			// timer wraps and the barb returns to the origin.
			float barbTravelTime = barbAnimateTime * _beamLength;
			timer += 1f * Time.deltaTime;
			if (timer >= barbTravelTime)
			{
				timer = 0f;
			}
			transformBarb.position = transformOrigin.position + transformOrigin.forward * (_beamLength * (timer / barbTravelTime));
			yield return null;
		}
	}

	public void SetTripwireBeamType(EnemyTripwire.TripwireType newType)
	{
		_currentTripwireType = newType;
		// Energy flow is switched off first, so only Prime shows it. Standard, Big and Turbo share
		// the default colours.
		transformEnergyFlow.gameObject.SetActive(value: false);
		switch (newType)
		{
		case EnemyTripwire.TripwireType.Standard:
		case EnemyTripwire.TripwireType.Big:
		case EnemyTripwire.TripwireType.Turbo:
			SetTripwireMaterials(colorBeam, colorShell);
			break;
		case EnemyTripwire.TripwireType.Prime:
			SetTripwireMaterials(colorBeamPrime, colorShellPrime);
			transformEnergyFlow.gameObject.SetActive(value: true);
			break;
		case EnemyTripwire.TripwireType.Boss:
			SetTripwireMaterials(colorBeamBoss, colorShellBoss);
			break;
		}
	}

	private void SetTripwireMaterials(Color beam, Color shell)
	{
		// Renderer.materials returns this renderer's own material instances; index 0 is the shell
		// and index 1 is the beam. The same instances are then assigned to the barb, origin, hit
		// point, energy flow and beam renderers, so they all share one colour set.
		Material[] materials = rendererBeam.materials;
		shellMaterial = materials[0];
		beamMaterial = materials[1];
		blastMaterial = rendererBlast.material;
		beamMaterial.SetColor(_beamColorID, beam);
		shellMaterial.SetColor(_shellColorID, shell);
		blastMaterial.SetColor(_blastColorID, beam);
		blastMaterial.SetColor(_blastAltColorID, shell);
		Material[] shellAndBeam = new Material[2] { shellMaterial, beamMaterial };
		rendererBarb.material = beamMaterial;
		rendererBeam.materials = shellAndBeam;
		rendererEnergyFlow.material = shellMaterial;
		rendererHitPoint.materials = shellAndBeam;
		rendererOrigin.material = beamMaterial;
		rendererBlast.material = blastMaterial;
	}

	public void UpdateBeamLength(float newBeamLength)
	{
		// Skipped when the length is approximately unchanged. Otherwise the beam is scaled, the
		// hit point is placed length units along the origin's forward, and the hum mover is
		// created if needed and moved to the new line.
		if (!Mathf.Approximately(newBeamLength, _beamLength))
		{
			_beamLength = newBeamLength;
			Vector3 localScale = transformBeam.localScale;
			localScale.z = _beamLength * _beamStartLength;
			transformBeam.localScale = localScale;
			transformHitPoint.position = transformOrigin.position + transformOrigin.forward * _beamLength;
			if (_beamSFXMover == null)
			{
				InitializeBeamSFXMover();
			}
			if (_beamSFXMover != null)
			{
				_beamSFXMover.SetLinePositions(transformOrigin.position, transformHitPoint.position);
			}
		}
	}

	public void SetBeamWidth(float width)
	{
		Vector3 localScale = transformBeam.localScale;
		localScale.x = width;
		localScale.y = width;
		transformBeam.localScale = localScale;
	}

	public void UpdateBeamDischarge(float dischargeAmount)
	{
		if (!Mathf.Approximately(dischargeAmount, _beamDischargeAmount))
		{
			// The stored value is clamped to 0–1 and written to the origin, beam, hit point and
			// energy flow materials; the barb and blast renderers are not written.
			_beamDischargeAmount = Mathf.Clamp01(dischargeAmount);
			rendererOrigin.material.SetFloat(_dischargeID, _beamDischargeAmount);
			rendererBeam.materials[0].SetFloat(_dischargeID, _beamDischargeAmount);
			rendererBeam.materials[1].SetFloat(_dischargeID, _beamDischargeAmount);
			rendererHitPoint.materials[0].SetFloat(_dischargeID, _beamDischargeAmount);
			rendererHitPoint.materials[1].SetFloat(_dischargeID, _beamDischargeAmount);
			rendererEnergyFlow.material.SetFloat(_dischargeID, _beamDischargeAmount);
		}
	}

	public void Die()
	{
		// Deactivating the object also stops its coroutines, including the barb loop.
		base.gameObject.SetActive(value: false);
	}

	public void OnDischargeStart()
	{
		// Needs Start to have run, because that is where the barb routine is stored.
		StopCoroutine(_animateBarbRoutine);
		transformBarb.gameObject.SetActive(value: false);
		SetBeamWidth(_beamDischargeWidth);
	}
}
