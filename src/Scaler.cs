using System.Collections;
using UnityEngine;

/// <summary>
/// Pops or shrinks a UI element's scale on unscaled time, so it animates in menus and the bestiary
/// while the game is paused. A new call replaces one still running.
/// </summary>
public class Scaler : MonoBehaviour
{
    /// <summary>
    /// Marks an element that OpenMenu leaves at its scale instead of growing it from zero.
    /// </summary>
    public bool bzz;

    // The pop goes to 1.2 and back at 8 scale units per real second.
    private float speed = 8;
    private float overshoot = 1.2f;

    private Coroutine process;

    /// <summary>
    /// Scales a little past 1 and settles at exactly 1: from 0 the element grows in, from 1 it pulses.
    /// </summary>
    public void Animation()
    {
        Run(Vector3.one * overshoot, Vector3.one);
    }

    /// <summary>
    /// Shrinks the element to exactly 0.
    /// </summary>
    public void AnimationToZero()
    {
        Run(Vector3.zero, Vector3.zero);
    }

    private void Run(Vector3 peak, Vector3 end)
    {
        if (process != null)
        {
            StopCoroutine(process);
        }
        // An inactive element cannot run a coroutine, so it takes its final scale at once.
        if (!gameObject.activeInHierarchy)
        {
            transform.localScale = end;
            process = null;
            return;
        }
        process = StartCoroutine(ScaleTo(peak, end));
    }

    /// <summary>
    /// Gives way to other code that moves the same scale: when, after a frame, the scale is not the
    /// one it set, it stops.
    /// </summary>
    private IEnumerator ScaleTo(Vector3 peak, Vector3 end)
    {
        foreach (Vector3 target in new[] { peak, end })
        {
            while (transform.localScale != target)
            {
                Vector3 set = Vector3.MoveTowards(transform.localScale, target, Time.unscaledDeltaTime * speed);
                transform.localScale = set;
                yield return null;
                if (transform.localScale != set)
                {
                    yield break;
                }
            }
        }
    }
}
