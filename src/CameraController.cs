/*
 * Follows the target on the ground plane at a fixed offset, using unscaled time. It can pause that
 * follow to pan to a boss in slow motion and show the boss bar, then hand control back. Shake
 * moves the parent transform, so it does not fight the follow movement on this transform.
 */
using System.Collections;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public GameController gameController;
    public Transform target;
    public float speed;
    private Vector3 offset;
    private bool showingBoss;
    private bool shakeProcess;

    private void Awake()
    {
        // The offset is measured once in Awake, so the camera keeps that initial distance from the
        // target.
        offset = transform.position - target.position;
    }

    private void Update()
    {
        if (!showingBoss)
        {
            // The target's height is flattened to 0 before the offset is added, so the camera's
            // height stays fixed.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(target.position.x, 0, target.position.z) + offset, Time.unscaledDeltaTime * speed);
        }
    }

    public void ShowBoss(Transform boss)
    {
        showingBoss = true;
        StartCoroutine(DelayToPlayer(boss.position));
    }

    /// <summary>
    /// While a shake is running, new shake requests are dropped rather than stacked.
    /// </summary>
    public void OnShake()
    {
        if (shakeProcess)
        {
            return;
        }
        StartCoroutine(Shake(0.15f, 0.35f));
    }

    private IEnumerator ShowBossHp()
    {
        // Raises the boss bar and lowers the mission text at 2 per second, a 0.5 s cross-fade from
        // full values.
        while(gameController.bossBar.alpha < 1)
        {
            gameController.bossBar.alpha = Mathf.MoveTowards(gameController.bossBar.alpha, 1, Time.unscaledDeltaTime * 2);
            gameController.missionText.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(gameController.missionText.GetComponent<CanvasGroup>().alpha, 0, Time.unscaledDeltaTime * 2);
            yield return null;
        }
    }

    private IEnumerator Shake(float duration, float magnitude)
    {
        shakeProcess = true;
        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            // Writes an absolute position, so the parent jitters around the world origin and is
            // put back at zero afterwards.
            transform.parent.position = new Vector3(x, y, 0);
            elapsed += Time.unscaledDeltaTime;

            yield return null;
        }
        transform.parent.position = Vector3.zero;
        shakeProcess = false;
    }

    private IEnumerator DelayToPlayer(Vector3 tar)
    {
        // Slows the game to a tenth of normal speed while the camera pans. The pan uses unscaled
        // time, so it keeps its normal speed.
        Time.timeScale = 0.1f;
        Vector3 destination = new Vector3(tar.x, 0, tar.z) + offset;
        // MoveTowards lands exactly on the destination, so this exact comparison does end the
        // loop.
        while (transform.position != destination)
        {
            transform.position = Vector3.MoveTowards(transform.position, destination, Time.unscaledDeltaTime * speed);
            yield return null;
        }
        StartCoroutine(ShowBossHp());
        gameController.canvas.GetComponent<Animator>().SetTrigger("Boss");
        // Holds the slow motion for 1.5 real seconds after arriving. Then normal speed and normal
        // following resume.
        yield return new WaitForSecondsRealtime(1.5f);
        Time.timeScale = 1;
        showingBoss = false;
    }
}
