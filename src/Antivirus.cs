/*
 * Runs a one-shot revive sequence as a coroutine, then removes its own object. It fades the
 * restart button and pulls the fog back, restores normal time, spawns the nova effect and resumes
 * living zombies. It then resurrects the player and clears nearby zombies.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Antivirus : MonoBehaviour
{
    public Transform player;
    public GameObject antivirusNova;

    private GameController gController;

    /// <summary>
    /// The fades use unscaled time and realtime waits because the time scale is only reset to 1
    /// partway through. Scaled waits would stall while time is frozen.
    /// </summary>
    private IEnumerator Start()
    {
        gController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        player = gController.player.transform;
        gController.player.GetComponent<Animator>().SetBool("Dead", false);
        var main = gController.menuParticles.main;
        main.loop = false;
        // The alpha falls 6 per second, so a fully visible button fades out in about 0.17 s.
        while (gController.restartButton.GetComponent<CanvasGroup>().alpha > 0)
        {
            gController.restartButton.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(gController.restartButton.GetComponent<CanvasGroup>().alpha, 0, Time.unscaledDeltaTime * 6);
            yield return null;
        }
        // Fog end is kept at twice the start, so the start's target of 15 ends with fog from 15 to
        // 30. From a start of 6 this takes 0.5 s at 18 per second.
        while (RenderSettings.fogStartDistance < 15)
        {
            RenderSettings.fogStartDistance = Mathf.MoveTowards(RenderSettings.fogStartDistance, 15, Time.unscaledDeltaTime * 18);
            RenderSettings.fogEndDistance = RenderSettings.fogStartDistance * 2;
            yield return null;
        }
        yield return new WaitForSecondsRealtime(0.9f);
        Time.timeScale = 1;
        Instantiate(antivirusNova, player.transform.position + Vector3.up, antivirusNova.transform.rotation);
        yield return new WaitForSecondsRealtime(0.3f);
        // Only zombies with hit points left get their run animation and navigation back. Dead ones
        // stay stopped.
        for (int i = 0; i < gController.zombies.Count; i++)
        {
            if (gController.zombies[i].GetComponent<ZombieController>().currHp > 0)
            { 
                gController.zombies[i].GetComponent<Animator>().SetBool("Run", true);
                gController.zombies[i].GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = true;
                gController.zombies[i].GetComponent<UnityEngine.AI.NavMeshAgent>().isStopped = false;
            }
        }
        player.GetComponent<PlayerController>().Ressurect();
        // Within 4.5 units of the player, boss zombies are only knocked back, while every other
        // zombie gets kill damage.
        Collider[] colliders = Physics.OverlapSphere(player.transform.position, 4.5f);
        foreach (Collider col in colliders)
        {
            if (col.CompareTag("Zombie"))
            {
                if (col.GetComponent<ZombieController>().boss)
                {
                    col.GetComponent<ZombieController>().KnockbackRef();
                }
                else
                {
                    col.GetComponent<ZombieController>().GetKillDamage();
                }                
            }
        }
        Destroy(gameObject);
    }

}
