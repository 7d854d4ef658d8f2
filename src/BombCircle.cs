/*
 * Grows a bomb marker to scale 6, fills its timer bar, then explodes, damaging any player within 3
 * units before destroying itself.
 */
using System.Collections;
using UnityEngine;

public class BombCircle : MonoBehaviour
{
    public GameObject explosion;
    public GameObject timer;
    public float speed;
    public Color barColor;

    private float time;

    private IEnumerator Start()
    {
        timer.GetComponent<Renderer>().material.SetColor("_TintColor", barColor);
        // Grows 20 units per second, so from scale 1 the marker reaches 6 in 0.25 s.
        while (transform.localScale.x < 6)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * 6, Time.deltaTime * 20);
            yield return null;
        }
        // Time climbs to 1 at speed per second, so a speed of 2 fills the bar in 0.5 s.
        while (time < 1)
        {
            time += Time.deltaTime * speed;
            timer.transform.localScale = Vector3.one * time;
            yield return null;
        }
        Instantiate(explosion, transform.position + Vector3.up * 0.2f, explosion.transform.rotation);
        Collider[] col = Physics.OverlapSphere(transform.position, 3f);
        foreach(Collider c in col)
        {
            if (c.CompareTag("Player"))
            {
                c.GetComponent<PlayerController>().GetDamage();
            }
        }
        Destroy(gameObject);
    }
}
