/*
 * Runs a one-off timed sequence on a leftover object, then destroys it. Its flags choose the
 * steps: UI pieces are flung and faded out, football parts get their collider back after a second,
 * and heads and football parts sink out of sight before removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




public class GarbageDestroyer : MonoBehaviour
{
    public bool bulletUiImpact;     //if UI part
    public bool head;
    public bool footbalPart;
    public float delay = 1;


    private IEnumerator Start()
    {
        if (bulletUiImpact)
        {
            GetComponent<Rigidbody2D>().AddForce(Vector2.one * Random.Range(50f, 100f), ForceMode2D.Impulse);
            GetComponent<Rigidbody2D>().AddTorque(Mathf.Abs(Random.Range(5f, 8f)), ForceMode2D.Impulse);
            yield return new WaitForSeconds(0.4f);
            while (GetComponent<CanvasGroup>().alpha > 0)
            {
                // Fading at 3 alpha per second, a fully opaque piece disappears in about a third
                // of a second.
                GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(GetComponent<CanvasGroup>().alpha, 0, Time.deltaTime * 3);
                yield return null;
            }
        }
        if (footbalPart)
        {
            yield return new WaitForSeconds(1);
            GetComponent<Collider>().enabled = true;
        }


        yield return new WaitForSeconds(delay);
        if (head || footbalPart)
        {
            // The Rigidbody is removed so physics no longer fights the scripted slide, which sinks
            // the object 2 units at 2 units per second, taking about one second.
            Destroy(GetComponent<Rigidbody>());
            Vector3 toDel = transform.position + Vector3.down * 2;
            while (transform.position.y > toDel.y)
            {
                transform.position = Vector3.MoveTowards(transform.position, toDel, Time.deltaTime * 2);
                yield return null;
            }
        }
        Destroy(gameObject);
    }
}
