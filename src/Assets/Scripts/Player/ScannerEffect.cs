// The game's scan wave: a sphere growing from where it was triggered (rapture, stomp) that the
// rapture uses to find what it has reached.
using UnityEngine;

public class ScannerEffect : MonoBehaviour
{
    public float raptureSpeed = 120f;
    public float stompSpeed = 60f;
    public float stompMaxRadius = 20f;

    private Vector3 _source;
    private float _radius;
    private float _speed;
    private float _maxRadius;
    private bool _scanning;

    private void Awake()
    {
        // Plain assignment, so the last ScannerEffect to wake replaces any earlier one as
        // RM.scannerEffect.
        RM.scannerEffect = this;
    }

    public void OnRapture()
    {
        // A rapture scan has no cap and keeps growing until another scan restarts it.
        StartScan(raptureSpeed, float.PositiveInfinity);
    }

    public void OnStomp()
    {
        StartScan(stompSpeed, stompMaxRadius);
    }

    private void StartScan(float speed, float maxRadius)
    {
        // The source is fixed when the scan starts, at the mech's position if there is one and
        // otherwise this object's. It does not follow the mech afterwards.
        _source = RM.mechController != null ? RM.mechController.transform.position : transform.position;
        _radius = 0f;
        _speed = speed;
        _maxRadius = maxRadius;
        _scanning = true;
    }

    private void Update()
    {
        if (!_scanning)
        {
            return;
        }
        _radius += _speed * Time.deltaTime;
        // A stomp stops at its max radius and keeps that radius, so GetIsWithinScanArea still
        // reports points inside it after the wave has ended.
        if (_radius >= _maxRadius)
        {
            _radius = _maxRadius;
            _scanning = false;
        }
    }

    public float GetDistanceFromSource(Vector3 position)
    {
        return Vector3.Distance(_source, position);
    }

    public bool GetIsWithinScanArea(Vector3 position)
    {
        // Before any scan, the radius is 0 and the source is the origin, so only the origin itself
        // counts as within.
        return GetDistanceFromSource(position) <= _radius;
    }
}
