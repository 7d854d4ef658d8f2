/*
 * Launches a bullet along its up axis, colours its trail by upgrade type, and on impact damages a
 * zombie and then freezes. It is destroyed one second later.
 */
using System.Collections;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public Upgrade upgrade;
    public float speed;
    /// <summary>
    /// This zombie is never damaged by the bullet, even when it touches it.
    /// </summary>
    public ZombieController dontUsefor;
    private bool hit;

    private void Start()
    {
        GetComponent<Rigidbody>().AddForce(transform.up * speed * 100);
        if (upgrade.boostType == Upgrade.Type.DoubleDamage)
        {
            GetComponent<TrailRenderer>().startColor = Color.red;
        }
        if (upgrade.boostType == Upgrade.Type.PiercingBullets)
        {
            GetComponent<TrailRenderer>().startColor = Color.cyan;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The hit flag blocks repeated damage from later contacts during the one-second delay.
        if (collision.gameObject.GetComponent<ZombieController>() && collision.gameObject.GetComponent<ZombieController>() != dontUsefor && !hit)
        {
            collision.gameObject.GetComponent<ZombieController>().GetDamage(upgrade);
        }
        // Other bullets are ignored, so they never stop this one. Any other surface makes it
        // kinematic and starts the delayed removal.
        if (!collision.collider.CompareTag("Bullet") && !hit)
        {
            GetComponent<Rigidbody>().isKinematic = true;
            StartCoroutine(DestroyDelay());
        }
    }

    /// <summary>
    /// Sets hit before waiting, so every further collision does nothing.
    /// </summary>
    private IEnumerator DestroyDelay()
    {
        hit = true;
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
}
