/*
 * Component holding a projectile's velocity and lifetime, with OnSpawn and OnDespawn entry points.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
  private Vector3 _velocity;
  private float _lifetime;

  private void Start() { }

  public void OnSpawn(Vector3 velocity, float _lifetime) { }

  public void OnDespawn() { }

  private void Update() { }
}
