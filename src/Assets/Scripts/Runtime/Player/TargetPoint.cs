/*
 * Keeps a static registry of target points, each added while it is enabled and has a collider.
 * IsViewable casts a ray from an origin toward the collider's bounds centre and judges visibility
 * from the two nearest hits, recording the result and the frame number. Extents and Center read
 * the collider's bounds and, while the point is static, cache them after the first read.
 */
using System.Collections.Generic;
using Shared;
using UnityEngine;

public class TargetPoint : MonoBehaviour
{
	public bool isStatic = true;

	/// <summary>
	/// Shared by every instance. Contains checks keep each point in the list once.
	/// </summary>
	private static List<TargetPoint> _targets = new List<TargetPoint>(256);

	private Collider _collider;

	private BaseDamageable _damageable;

	private bool _inView;

	private int _lastFrameViewCheck;

	/// <summary>
	/// Shared hit buffer; IsViewable clears the entries it used.
	/// </summary>
	private static RaycastHit[] _raycasts = new RaycastHit[100];

	private bool _isStatic;

	private bool _hasCachedExtents;

	private float _cachedExtents;

	private bool _hasCachedCenter;

	private Vector3 _cachedCenter;

	private static int _mask = -21025;

	public bool DEDBUG;

	private const float MaxDist = 500f;

	public static List<TargetPoint> Targets => _targets;

	public BaseDamageable GetBaseDamageable()
	{
		return _damageable;
	}

	public bool InView => _inView;

	public int LastFrameViewed => _lastFrameViewCheck;

	public bool IsStatic
	{
		get
		{
			return _isStatic;
		}
		set
		{
			if (_isStatic != value)
			{
				_isStatic = value;
				if (_isStatic)
				{
					// Becoming static drops the caches, so the next read captures the current
					// bounds. When a point is not static, the getters ignore the caches.
					_hasCachedExtents = (_hasCachedCenter = false);
				}
			}
		}
	}

	/// <summary>
	/// On first enable, OnEnable runs before Start while _collider is still null, so the first
	/// registration happens here. Later re-enables register in OnEnable.
	/// </summary>
	private void Start()
	{
		_isStatic = isStatic;
		_damageable = GetComponent<BaseDamageable>();
		_collider = GetComponent<Collider>();
		if (!_targets.Contains(this))
		{
			_targets.Add(this);
		}
	}

	private void OnEnable()
	{
		if (_collider != null && !_targets.Contains(this))
		{
			_targets.Add(this);
		}
	}

	private void OnDisable()
	{
		_targets.Remove(this);
	}

	public bool IsViewable(Vector3 origin)
	{
		_lastFrameViewCheck = Time.frameCount;
		if (_collider == null)
		{
			_inView = false;
			return false;
		}
		// The ray is 500 units long, uses the fixed mask and ignores triggers.
		int hitCount = Physics.RaycastNonAlloc(new Ray(origin, (_collider.bounds.center - origin).normalized), _raycasts, MaxDist, _mask, QueryTriggerInteraction.Ignore);
		if (hitCount == 0)
		{
			_inView = false;
			return false;
		}
		PopClosestHits(hitCount, _raycasts, out var first, out var second);
		bool isVisible = first.collider != null && first.collider.transform == _collider.transform;
		// If the nearest hit is another object, the second-nearest is accepted as well, unless the
		// nearest hit is on layer 0.
		if (!isVisible && second.collider != null && first.collider.gameObject.layer != 0)
		{
			isVisible = second.collider.transform == _collider.transform;
		}
		for (int i = 0; i < hitCount; i++)
		{
			_raycasts[i] = default(RaycastHit);
		}
		_inView = isVisible;
		return isVisible;
	}

	/// <summary>
	/// Makes a single pass keeping the two smallest distances; hits at or beyond MaxDist are
	/// skipped. Example: distances 5, 2, 8 give first = index 1 and second = index 0. An empty slot
	/// returns a default hit with a null collider.
	/// </summary>
	private static void PopClosestHits(int count, RaycastHit[] hits, out RaycastHit first, out RaycastHit second)
	{
		float closestDistance = MaxDist;
		float secondDistance = MaxDist;
		int closestIndex = -1;
		int secondIndex = -1;
		for (int i = 0; i < count; i++)
		{
			float distance = hits[i].distance;
			if (distance < closestDistance)
			{
				secondDistance = closestDistance;
				closestDistance = distance;
				secondIndex = closestIndex;
				closestIndex = i;
			}
			else if (distance < secondDistance)
			{
				secondDistance = distance;
				secondIndex = i;
			}
		}
		first = ((closestIndex < 0) ? default(RaycastHit) : hits[closestIndex]);
		second = ((secondIndex < 0) ? default(RaycastHit) : hits[secondIndex]);
	}

	public bool IsOver(Vector3 origin, Vector3 dir)
	{
		if (_collider == null)
		{
			return false;
		}
		// The ray has no length limit and uses the default mask. On a miss, the collider is null
		// and the result is false.
		Physics.Raycast(new Ray(origin, dir), out var hitInfo);
		return hitInfo.collider == _collider;
	}

	public float AngleEdge(float distance)
	{
		float extents = Extents;
		// Inside the extents this returns 180; otherwise Mathf.Atan returns radians. Example:
		// extents 1 at distance 2 gives about 0.4636.
		if (distance < extents)
		{
			return 180f;
		}
		return Mathf.Atan(extents / distance);
	}

	public float Extents
	{
		get
		{
			if (_isStatic && _hasCachedExtents)
			{
				return _cachedExtents;
			}
			if (_collider == null)
			{
				_cachedExtents = 1f;
				_hasCachedExtents = true;
				return _cachedExtents;
			}
			Vector3 extents = _collider.bounds.extents;
			// Averages the three half-extents. Example: extents (1, 2, 3) gives about 2.
			_cachedExtents = extents.x * 0.3333f + extents.y * 0.3333f + extents.z * 0.3333f;
			_hasCachedExtents = true;
			return _cachedExtents;
		}
	}

	public Vector3 Center
	{
		get
		{
			if (_isStatic && _hasCachedCenter)
			{
				return _cachedCenter;
			}
			if (_collider == null)
			{
				_cachedCenter = Vector3.zero;
				_hasCachedCenter = true;
				return _cachedCenter;
			}
			_cachedCenter = _collider.bounds.center;
			_hasCachedCenter = true;
			return _cachedCenter;
		}
	}
}
