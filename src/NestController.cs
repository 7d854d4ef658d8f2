/*
 * Spawns zombies from a nest either at once, or when a delay runs out or the player comes within
 * spawnRadius, whichever happens first. Both triggers set open, so only the first one throws the
 * door and starts BornStart. Every spawn draws on the GameController's shared leftBornZombies
 * budget, and box nests refill and restart themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




public class NestController : MonoBehaviour
{
    public List<GameObject> zombies = new List<GameObject>();
    public GameObject doorPrefab;
    public Transform doorPos;
    public Transform spawn;
    public bool box;
    public bool open;
    public bool openOnStart;
    public float spawnRadius;
    public float spawnDelay;
    public float bornDelay;
    public int countOfZombies;
    private GameController gController;
    private GameObject door;


    private void Start()
    {
        gController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();

        // Each level shortens the delay by 0.04 seconds, so at level 10 a 3-second delay becomes
        // 2.6.
        bornDelay -= gController.levelController.level * 0.04f;

        // Kinds whose minLevel is above the current level are dropped. The i-- stops the loop from
        // skipping the element that shifts into the removed slot.
        for (int i = 0; i < zombies.Count; i++)
        {
            if (zombies[i].GetComponent<ZombieController>().minLevel > gController.levelController.level)
            {
                zombies.RemoveAt(i);
                i--;
            }
        }

        // The door is made first, since a player already in reach opens the nest at once.
        if (box)
        {
            door = Instantiate(doorPrefab, doorPos.position, doorPos.rotation, transform);
        }

        if (openOnStart) StartCoroutine(BornStart());
        else
        {
            StartCoroutine(BornDelay());
            StartCoroutine(ChekPlayer());
        }
    }


    IEnumerator BornDelay()
    {
        yield return new WaitForSeconds(bornDelay);
        if (gController.leftBornZombies > 0)
        {
            if (countOfZombies > gController.leftBornZombies) countOfZombies = gController.leftBornZombies;
            if (!open)
            {
                open = true;
                if (box)
                {
                    // The door gets a Rigidbody only now, so it stays fixed until opening and is
                    // then knocked outward along spawn.forward.
                    door.AddComponent<Rigidbody>();
                    door.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
                    door.GetComponent<Rigidbody>().AddForce(spawn.forward * 8, ForceMode.Impulse);
                    door.GetComponent<Rigidbody>().AddTorque(spawn.forward * 12, ForceMode.Impulse);
                }
                StartCoroutine(BornStart());
            }
        }
    }


    IEnumerator ChekPlayer()
    {
        if (gController.leftBornZombies > 0)
        {
            if (countOfZombies > gController.leftBornZombies) countOfZombies = gController.leftBornZombies;
            if (Vector3.Distance(transform.position, gController.player.transform.position) < spawnRadius && countOfZombies > 0 && !open)
            {
                open = true;
                if (box)
                {
                    door.AddComponent<Rigidbody>();
                    door.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
                    door.GetComponent<Rigidbody>().AddForce(spawn.forward * 8, ForceMode.Impulse);
                    door.GetComponent<Rigidbody>().AddTorque(spawn.forward * 12, ForceMode.Impulse);
                }
                StartCoroutine(BornStart());
            }
            // Checks again every half second by starting a fresh copy of this coroutine until the
            // nest opens, and stops once the global budget is empty.
            yield return new WaitForSeconds(0.5f);
            if (!open) StartCoroutine(ChekPlayer());
        }
    }


    /// <summary>
    /// Spawns until the nest, the global budget or the mission runs out; a nest left with no kind
    /// of the day spawns nothing.
    /// </summary>
    IEnumerator BornStart()
    {
        while (countOfZombies > 0 && gController.leftBornZombies > 0 && !gController.missionComplete && zombies.Count > 0)
        {
            int picked = 0;
            float totalChance = 0;
            for (int i = 0; i < zombies.Count; i++)
            {
                totalChance += zombies[i].GetComponent<ZombieController>().bornChance;
            }
            // In this weighted pick, with chances 1 and 3, a draw of 2.5 is past the first total
            // of 1 and below 4, so index 1 is chosen. A draw equal to the full total matches
            // nothing and keeps index 0.
            float rand = Random.Range(0, totalChance);
            float top = 0;
            for (int i = 0; i < zombies.Count; i++)
            {
                top += zombies[i].GetComponent<ZombieController>().bornChance;
                if (rand < top)
                {
                    picked = i;
                    break;
                }
            }

            // When canZombies is zero, no zombie is made or counted, but the loop still waits
            // spawnDelay and tries again.
            if (gController.canZombies > 0)
            {
                var go = Instantiate(zombies[picked], spawn.position, spawn.rotation);
                go.GetComponent<ZombieController>().chaseForPlayer = true;
                countOfZombies--;
                gController.leftBornZombies--;
            }
            yield return new WaitForSeconds(spawnDelay);
            // Nests opened at start spawn at most one zombie per run of this coroutine.
            if (openOnStart) break;
        }
        // Box nests add 1 to 3 more zombies, since the integer Random.Range excludes 4. They start
        // another run after bornDelay while the controller's countOfZombies is above zero.
        if (box) countOfZombies += Random.Range(1, 4);
        if(gController.countOfZombies > 0 && box)
        {
            yield return new WaitForSeconds(bornDelay);
            StartCoroutine(BornStart());
        }
    }
}
