/*
 * A projectile moved in world space along the direction given to SetupBullet and destroyed on
 * entering any trigger collider not tagged Player.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public int damage = 1;
    public float speed;

    private Vector3 movementDirection;
    
    public void SetupBullet(Vector3 newDirection)
    {
        movementDirection = newDirection;
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step. The direction is not
        // normalized here, so its length scales the speed.
        transform.Translate(movementDirection * speed * Time.deltaTime, Space.World);
    }

    void OnTriggerEnter(Collider c) {
        if (c.CompareTag("Player"))
            return;

        Debug.Log("Bullet Hit");
        Destroy(gameObject);
    }
}
