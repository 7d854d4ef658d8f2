/*
 * Runs one enemy from spawn to corpse. Awake picks a random head, body and, unless the type is
 * nolegs, legs; it sets hp, records new bestiary entries in PlayerPrefs, and either registers the
 * zombie with the GameController or waits for EmergeProcess. SearchPlayer polls until the player
 * is within 15 units and sets chaseForPlayer. From then on, Update steers the NavMeshAgent and
 * sets the Run and Attack animator flags. GetDamage applies bullet upgrades and, on death, starts
 * an explosion, a resurrection or a sinking corpse. The shared effectProcess flag keeps timed
 * effects from overlapping, and the rage flag hands movement to the boss charge.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
using UnityEngine.UI;
using System.Collections.Generic;

public class ZombieController : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake. gController is found by the GameController tag, so an object with that tag
    /// and component must exist before this zombie wakes.
    /// </summary>
    private AudioSource aSource;
    private Animator anim;
    private NavMeshAgent agent;
    private GameController gController;
    public enum zombieType
    {
        walk,
        run,
        distance,
        tank,
        bomb,
        nolegs
    };

    /// <summary>
    /// Ressurection sets this to true, and GetDamage starts a resurrection only while it is false,
    /// so a zombie that has risen once stays down next time.
    /// </summary>
    private bool ressurector;
    public GameObject[] effects;
    [Header("Body settings")]
    public GameObject[] heads;
    public GameObject[] bodys;
    public GameObject[] legs;
    [Header("Zombie settings")]
    public int zombieId;
    public float moveSpeed = 3.5f;
    public float moveAnimSpeed = 0.7f;
    public float bossHpMultiplier;
    public int minLevel;
    public int bornChance;
    public float abilityDelay;
    public bool chaseForPlayer;
    public GameObject footballCube;
    public GameObject footballTarget;
    public GameObject greenExplosion;
    public GameObject[] bloods;
    public Transform player;
    public GameObject headDoll;
    public TargetIconController targetIcon;
    /// <summary>
    /// Any value below 1 counts as dead everywhere in this class. For bosses, Awake replaces the
    /// inspector value.
    /// </summary>
    public int currHp = 2;
    public zombieType type;
    public bool boss;
    /// <summary>
    /// When true, Awake neither registers the zombie nor starts SearchPlayer; EmergeProcess does
    /// both later.
    /// </summary>
    public bool emerge;
    /// <summary>
    /// While true, Update skips the attack step. A non-boss tank only takes bullet damage while
    /// this is true.
    /// </summary>
    public bool fatique;
    /// <summary>
    /// True while a FootbalRage charge runs: Update leaves the agent alone and BossAbility won't
    /// start a second charge.
    /// </summary>
    public bool rage;
    /// <summary>
    /// For a tank boss, each entry whose Rigidbody is still kinematic is one extra life that gets
    /// knocked off when hp runs out.
    /// </summary>
    public List<GameObject> footbalParts = new List<GameObject>();

    private int headId;
    private int startHp;
    /// <summary>
    /// Set to 7 for boss id 5 and lowered once per part knocked off. The boss bar is refreshed only
    /// while it is 0.
    /// </summary>
    private int footbalCounts;
    /// <summary>
    /// The player's position captured when a charge starts, so the charge heads to a fixed point
    /// even if the player moves.
    /// </summary>
    private Vector3 footbalTarget;
    /// <summary>
    /// Set by the timed effect coroutines so that knockback, slowing and explosions don't stack on
    /// the same zombie.
    /// </summary>
    private bool effectProcess;
    /// <summary>
    /// Handle kept so GetKillDamage can cancel a pending resurrection.
    /// </summary>
    private Coroutine ressurection;

    void Awake()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        aSource = GetComponent<AudioSource>();
        // Speeds set here are restored by FootbalRage and Slowling after they change them.
        agent.speed = moveSpeed;
        anim.SetFloat("MoveSpeed", moveAnimSpeed);
        gController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        player = gController.player.transform;

        if (!emerge)
        {
            gController.zombies.Add(gameObject);
            StartCoroutine(SearchPlayer());
        }
        else
        {
            if (!boss)
                Instantiate(greenExplosion, new Vector3(transform.position.x, 0.1f, transform.position.z), greenExplosion.transform.rotation);
            anim.SetBool("Emerge", true);
        }

        // Kept because headDoll copies this head and the headshot and explosion paths hide it
        // later.
        headId = Random.Range(0, heads.Length);

        // A nolegs zombie enables only a head and a body; every other type also gets random legs.
        switch (type)
        {
            case zombieType.nolegs:
                heads[headId].SetActive(true);
                bodys[Random.Range(0, bodys.Length)].SetActive(true);
                break;
            default:
                heads[headId].SetActive(true);
                bodys[Random.Range(0, bodys.Length)].SetActive(true);
                legs[Random.Range(0, legs.Length)].SetActive(true);
                break;
        }

        // The detachable head copies the chosen head's mesh and materials so the flying head
        // matches the one on the body.
        headDoll.GetComponent<MeshFilter>().mesh = heads[headId].GetComponent<SkinnedMeshRenderer>().sharedMesh;
        headDoll.GetComponent<Renderer>().materials = heads[headId].GetComponent<Renderer>().materials;

        if (boss)
        {
            // Level is clamped to 19..100, divided by 3, scaled and truncated. Example: level 10
            // with multiplier 3 gives 19 / 3 * 3 = 19 hp; level 30 with multiplier 2 gives 20.
            currHp = (int)(Mathf.Clamp(gController.levelController.level, 19, 100) / 3f * bossHpMultiplier);            
        }            
        else
        {
            // Integer Random.Range excludes the top value, so 0..4 gives a one-in-five chance of a
            // spawn sound.
            if (Random.Range(0, 5) == 4)
            {
                aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
            }
        }     
        // Fixed reference for the boss bar ratio and for the hp refill after a tank boss loses a
        // part.
        startHp = currHp;
        if (boss)
        {
            gController.bossBar.transform.GetChild(0).GetComponent<Image>().fillAmount = (float)currHp / startHp;
            // Boss ids 2 through 5 run the repeating ability loop; id 5 also starts with 7 parts
            // counted.
            switch (zombieId)
            {
                case 5:
                    footbalCounts = 7;
                    StartCoroutine(BossAbility());
                    break;
                case 2:
                case 3:
                case 4:
                    StartCoroutine(BossAbility());
                    break;
            }
        }
        if (!boss)
        {
            // Takes a spawn slot; Corpse gives it back.
            gController.canZombies--;
            // ZBook holds the highest non-boss id seen. A higher id plays a cue, shows or pulses
            // the bookmark and saves the new id. BBook does the same for bosses.
            if (PlayerPrefs.GetInt("ZBook") < zombieId)
            {
                gController.uiSource.PlayOneShot(gController.interfaceFx[2]);
                if (gController.bookMark.activeInHierarchy)
                    gController.bookMark.GetComponent<Scaler>().Animation();
                else
                    gController.bookMark.SetActive(true);
                PlayerPrefs.SetInt("ZBook", zombieId);
                gController.UpdateBook();
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("BBook") < zombieId)
            {
                gController.uiSource.PlayOneShot(gController.interfaceFx[2]);
                if (gController.bookMark.activeInHierarchy)
                    gController.bookMark.GetComponent<Scaler>().Animation();
                else
                    gController.bookMark.SetActive(true);
                PlayerPrefs.SetInt("BBook", zombieId);
                gController.UpdateBook();
            }
        }
    }

    /// <summary>
    /// Does the registration and player search that Awake skips when emerge is set.
    /// </summary>
    public void EmergeProcess()
    {
        gController.zombies.Add(gameObject);
        StartCoroutine(SearchPlayer());
    }

    /// <summary>
    /// Each pass acts by zombieId while alive, then waits abilityDelay and restarts itself while hp
    /// is positive. Ids 5 and 4 wait before acting too, so with abilityDelay 5 they act every 10
    /// seconds, while ids 3 and 2 act every 5.
    /// </summary>
    IEnumerator BossAbility()
    {
        if (currHp > 0)
        {
            switch (zombieId)
            {
                case 5:
                    yield return new WaitForSeconds(abilityDelay);
                    if (!rage)
                    {
                        // The charge target is the player's position at this moment.
                        footbalTarget = player.position;
                        StartCoroutine(FootbalRage());
                        rage = true;
                    }
                    break;
                case 4:
                    yield return new WaitForSeconds(abilityDelay);
                    for (int i = 0; i < 6; i++)
                    {
                        // canZombies is only checked here, not lowered, so all six spawns happen
                        // whenever it is above 0 at each check.
                        if (gController.canZombies > 0)
                        {
                            // Each point lies in a 16 by 16 square centred on the player, at
                            // ground height 0.1.
                            Vector3 emergePosition = new Vector3(gController.player.transform.position.x + Random.Range(-8f, 8f), 0.1f, gController.player.transform.position.z + Random.Range(-8f, 8f));
                            Instantiate(greenExplosion, emergePosition, greenExplosion.transform.rotation);
                        }
                    }
                    break;
                case 3:
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3 emergePosition = new Vector3(gController.player.transform.position.x + Random.Range(-8f, 8f), 0.1f, gController.player.transform.position.z + Random.Range(-8f, 8f));
                        Instantiate(greenExplosion, emergePosition, greenExplosion.transform.rotation);
                    }
                    break;
                case 2:
                    // Id 2 spawns a single effect at its own position, 1 unit up.
                    Instantiate(greenExplosion, new Vector3(transform.position.x, 1f, transform.position.z), greenExplosion.transform.rotation);
                    break;
            }
        }
        yield return new WaitForSeconds(abilityDelay);
        if(currHp>0)
            StartCoroutine(BossAbility());
    }

    /// <summary>
    /// Charges at speed 14 to footbalTarget with a ground marker, checks each frame until within
    /// 0.5 units, then stops and rests 2 seconds before resuming normal speed and clearing rage.
    /// </summary>
    IEnumerator FootbalRage()
    {
        if (currHp > 0)
        {
            aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
            footballCube.SetActive(true);
            agent.speed = 14;
            anim.SetFloat("MoveSpeed", 1f);
            agent.isStopped = false;
            anim.SetBool("Run", true);
            agent.destination = footbalTarget;
            GameObject targetMark = Instantiate(footballTarget, new Vector3(footbalTarget.x, 0.1f, footbalTarget.z), footballTarget.transform.rotation);
            // Ends only when the zombie gets within 0.5 units of the fixed target.
            while (Vector3.Distance(transform.position,footbalTarget)>0.5f)
            {
                yield return new WaitForEndOfFrame();
            }
            Destroy(targetMark);
            footballCube.SetActive(false);
            if (agent.enabled && !agent.isStopped)
            {
                agent.isStopped = true;
                anim.SetBool("Run", false);
            }
        }
        // The 2 second rest runs even if the boss died mid-charge; the restore below is then
        // skipped.
        yield return new WaitForSeconds(2f);
        if (currHp > 0)
        {
            agent.speed = moveSpeed;
            anim.SetFloat("MoveSpeed", moveAnimSpeed);
            agent.isStopped = false;
            anim.SetBool("Run", true);
            rage = false;
        }
    }

    /// <summary>
    /// Checks the distance every 0.5 seconds by starting a fresh copy of itself each time. Once
    /// chaseForPlayer is set, it stops for good.
    /// </summary>
    IEnumerator SearchPlayer()
    {
        if (Vector3.Distance(transform.position, gController.player.transform.position) < 15)
            chaseForPlayer = true;
        yield return new WaitForSeconds(0.5f);
        if (!chaseForPlayer)
        {
            StartCoroutine(SearchPlayer());
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Repeated every frame so the death animation holds while hp is below 1.
        if (currHp < 1)
        {
            anim.SetBool("Dead", true);
        }

        if (currHp > 0 && chaseForPlayer)
        {
            // A dead player halts this zombie and nothing else in Update runs.
            if (player.GetComponent<PlayerController>().die)
            {
                if (agent.enabled && !agent.isStopped)
                {
                    agent.isStopped = true;
                    anim.SetBool("Run", false);
                }
                return;
            }
            // During a charge FootbalRage owns the agent.
            if (rage)
                return;
            // While attacking, the destination stays where it was, so the swing finishes at the
            // spot it started.
            if (!anim.GetBool("Attack"))
                agent.destination = player.position;
            // Compares against the agent's destination, not the player. Out of range means keep
            // running, unless the agent was stopped by stun or fatigue.
            if (Vector3.Distance(transform.position, agent.destination) > agent.stoppingDistance)
            {
                anim.SetBool("Attack", false);
                anim.SetBool("Run", !agent.isStopped);
                return;
            }
            else if (!fatique)
            {
                if (boss)
                {
                    // A tank boss never turns or attacks from here; it only moves.
                    if (type == zombieType.tank)
                        return;
                }
                anim.SetBool("Run", false);
                // Turns at most 10 degrees per frame toward the player.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(gController.player.transform.position - transform.position), 10);
                // The attack starts only when the player itself, not just the destination, is
                // within stoppingDistance.
                if (Vector3.Distance(transform.position, gController.player.transform.position) <= agent.stoppingDistance)
                {
                    anim.SetBool("Attack", true);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a started attack: a distance zombie spits a projectile, every other type hits the
    /// player if still in reach. It resets the Attack flag so Update can decide again.
    /// </summary>
    public void OnAttack()
    {
        if (currHp < 1)
            return;
        if (boss)
        {
            // Tank bosses return here, so only non-boss tanks reach the fatigue step below.
            if (type == zombieType.tank)
                return;
        }
        aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
        if (type == zombieType.distance && currHp > 0 && anim.GetBool("Attack"))
        {
            // Spits only if still within stoppingDistance plus 0.2 and the head hasn't been shot
            // off (headDoll inactive). The spit comes from the head's parent with a forward
            // impulse of 7.
            if (Vector3.Distance(transform.position, agent.destination) <= agent.stoppingDistance+0.2f && currHp > 0 && anim.GetBool("Attack") && !headDoll.activeInHierarchy)
            {
                GameObject spit = Instantiate(greenExplosion, headDoll.transform.parent.position, Quaternion.identity);
                spit.GetComponent<Rigidbody>().AddForce(transform.forward * 7, ForceMode.Impulse);
            }
            anim.SetBool("Attack", false);
        }
        else
        {
            // Melee allows 0.3 units beyond stoppingDistance so a player stepping back slightly
            // still gets hit.
            if (Vector3.Distance(transform.position, gController.player.transform.position) <= agent.stoppingDistance + 0.3f && currHp > 0 && anim.GetBool("Attack"))
            {
                gController.player.GetComponent<PlayerController>().GetDamage();
                // A hit that kills the player switches off every zombie's agent, which halts all
                // chasing until a revive. A hit that rage absorbs leaves them chasing.
                if (gController.player.GetComponent<PlayerController>().die)
                {
                    for (int i = 0; i < gController.zombies.Count; i++)
                    {
                        gController.zombies[i].GetComponent<Animator>().SetBool("Run", false);
                        gController.zombies[i].GetComponent<ZombieController>().agent.enabled = false;
                    }
                }
            }
            anim.SetBool("Attack", false);
            // A non-boss tank tires after each attack, which opens its damage window in GetDamage.
            if (type == zombieType.tank && !fatique)
            {
                StartCoroutine(Fatique());
            }
        }
    }

    /// <summary>
    /// Instant kill used by Explosion on zombies in its radius. It always ends in a sinking corpse,
    /// with no resurrection roll and no AddRage.
    /// </summary>
    public void GetKillDamage()
    {
        // Cancelled before the hp check, so an already dead zombie that is waiting to rise is
        // stopped too.
        if (ressurection != null)
            StopCoroutine(ressurection);
        if (currHp < 1)
            return;
        currHp = 0;

        if (!boss)
        {
            gController.countOfZombies--;
            if (gController.levelController.gameType == LevelGenerator.Type.KillAll && !gController.bossSpawn)
                gController.UpdateMission();
        }

        else if (boss)
        {
            // Killing a boss this way ends the game at once.
            gController.canvas.GetComponent<Animator>().SetBool("Inf", true);
            gController.EndGame();
        }

        // Integer range 1..2 picks one of two death animations.
        anim.SetInteger("DeadType", Random.Range(1, 3));
        agent.isStopped = true;
        GetComponent<Collider>().enabled = false;
        agent.enabled = false;
        anim.SetBool("Dead", true);
        targetIcon.OnDead();
        StartCoroutine(Corpse());
        name = "Dead";
    }

    /// <summary>
    /// Applies one bullet hit with its upgrade. It ignores hits when this zombie or the player is
    /// dead.
    /// </summary>
    public void GetDamage(Upgrade bulletUpgrade)
    {
        if (currHp < 1 || gController.player.GetComponent<PlayerController>().die)
            return;
        // A non-boss tank that isn't fatigued deflects the bullet: a parented effect, no damage.
        if(type == zombieType.tank && !fatique && !boss)
        {
            Instantiate(greenExplosion, transform.position + transform.forward + Vector3.up, gController.player.transform.rotation, transform);
            return;
        }
        Quaternion hitRotation = player.transform.rotation;
        Instantiate(bloods[0], transform.position + Vector3.up * 1.5f + player.forward * 0.7f, hitRotation); 
        currHp--;
        aSource.PlayOneShot(gController.bulletFx[Random.Range(0, gController.bulletFx.Length)]);

        // A headshot kills any non-boss outright. The head only flies off if it is still on, so a
        // second headshot effect can't double the doll.
        if (bulletUpgrade.boostType == Upgrade.Type.Headshot && !boss)
        {
            if (heads[headId].activeInHierarchy && !headDoll.activeInHierarchy)
            {
                GetComponent<Collider>().enabled = false;
                Instantiate(effects[0], transform.position + Vector3.up * 1.8f, hitRotation);
                heads[headId].SetActive(false);
                headDoll.transform.SetParent(null);
                headDoll.SetActive(true);
                headDoll.GetComponent<Rigidbody>().AddForce(player.forward * 6, ForceMode.Impulse);
                headDoll.GetComponent<Rigidbody>().AddTorque(player.forward * 8, ForceMode.Impulse);
            }
            currHp = 0;
            
        }
        if (bulletUpgrade.boostType == Upgrade.Type.PiercingBullets)
        {
            Instantiate(bloods[1], transform.position + Vector3.up * 1.5f + player.forward * 0.7f, hitRotation);
            // The follow-up bullet points along the player-to-zombie line, pitched 90 degrees
            // about x. It starts one unit behind the zombie's facing and is marked with this
            // zombie in dontUsefor.
            Quaternion rotation = Quaternion.LookRotation(transform.position - player.position);
            rotation.eulerAngles += new Vector3(90, 0, 0);
            GameObject pierceBullet = Instantiate(player.GetComponent<PlayerController>().bullet, transform.position - transform.forward + Vector3.up * 1.5f, rotation);
            pierceBullet.GetComponent<Bullet>().dontUsefor = this;
            pierceBullet.GetComponent<TrailRenderer>().startColor = Color.cyan;
        }
        // With this second decrement, hp can fall to -1; every death check uses below 1.
        if (bulletUpgrade.boostType == Upgrade.Type.DoubleDamage)
        {
            currHp--;
        }
        if (boss)
        {
            if (footbalCounts == 0)
            gController.bossBar.transform.GetChild(0).GetComponent<Image>().fillAmount = (float)currHp / startHp;
        }
        if (currHp < 1)
        {
            if (!boss)
            {
                gController.countOfZombies--;
                if (gController.levelController.gameType == LevelGenerator.Type.KillAll && !gController.bossSpawn)
                    gController.UpdateMission();
                // A bomb zombie always explodes, whatever the bullet upgrade; other types explode
                // only from an ExplosionBullet.
                if (type == zombieType.bomb)
                {
                    if (!effectProcess)
                    {
                        StartCoroutine(GExplosion());
                    }
                }
                else if(bulletUpgrade.boostType == Upgrade.Type.ExplosionBullet)
                {
                    if (!effectProcess)
                        StartCoroutine(Explosion());
                }
            }
            else if (boss)
            {                             
                if (type == zombieType.tank)
                {
                    bool noPartLeft = true;
                    // Only the first part that is still kinematic (still attached) is knocked off
                    // per depletion. Once one is found, noPartLeft turns false and the loop breaks,
                    // because RemoveAt shifts the later indices down.
                    for (int i = 0; i < footbalParts.Count; i++)
                    {
                        if(footbalParts[i] != null)
                        {
                            if (footbalParts[i].GetComponent<Rigidbody>().isKinematic)
                            {
                                noPartLeft = false;
                                footbalParts[i].transform.SetParent(null);
                                footbalParts[i].GetComponent<Rigidbody>().isKinematic = false;
                                footbalParts[i].GetComponent<Rigidbody>().AddForce(player.forward * 6 + Vector3.up, ForceMode.Impulse);
                                footbalParts[i].GetComponent<Rigidbody>().AddTorque(player.forward * 8, ForceMode.Impulse);
                                footbalParts[i].GetComponent<GarbageDestroyer>().enabled = true;
                                footbalCounts--;
                                footbalParts.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    if (noPartLeft)
                    {
                        gController.canvas.GetComponent<Animator>().SetBool("Inf", true);
                        gController.EndGame();
                    }
                    else
                    {
                        // Refills instead of resetting: startHp 20 with currHp 0 becomes 20, or 19
                        // after a double-damage hit at 1 hp.
                        currHp += startHp;
                        return;
                    }                                  
                }
                else
                {
                    gController.canvas.GetComponent<Animator>().SetBool("Inf", true);
                    gController.EndGame();
                }
            }
            anim.SetInteger("DeadType", Random.Range(1, 3));
            agent.isStopped = true;
            GetComponent<Collider>().enabled = false;
            agent.enabled = false;
            anim.SetBool("Dead", true);
            targetIcon.OnDead();
            // StartCoroutine runs up to the first yield at once, so an explosion started above has
            // already set effectProcess and rules out rising. Otherwise the roll (1 or 2 out of
            // 0..2) gives a two-in-three chance while more than one zombie remains.
            if (Random.Range(0, 3) > 0 && !ressurector && gController.countOfZombies>1 && !effectProcess && !boss)
            {
                ressurection = StartCoroutine(Ressurection());
            }
            else
            {
                // A zombie that rises later gets no AddRage and no Corpse from this hit.
                gController.AddRage();
                StartCoroutine(Corpse());
                name = "Dead";
            }
        }
        else
        {
            // Side effects apply only to zombies that survive the hit and only for upgrades with a
            // positive value.
            if (bulletUpgrade.value > 0)
            {
                if (boss)
                {
                    if (type == zombieType.tank)
                    {
                        // A charging tank boss ignores knockback, stun and slowing.
                        if (rage)
                            return;
                    }
                }
                switch (bulletUpgrade.boostType)
                {
                    case Upgrade.Type.Knockback:
                        if (!effectProcess)
                        {
                            Instantiate(effects[1], transform.position + Vector3.up * 1.5f, hitRotation);
                            StartCoroutine(Knockback());
                        }
                        break;
                    case Upgrade.Type.Stun:
                        // The stun icon is parented above the head, scaled with height. Nothing
                        // here restarts the agent; EnableAgent resumes it when alive and enabled.
                        Instantiate(gController.stun, transform.position + Vector3.up + Vector3.up * transform.localScale.y, gController.stun.transform.rotation, transform);
                        agent.isStopped = true;
                        anim.SetInteger("HitType", Random.Range(0, 2));
                        anim.SetTrigger("GetDamage");
                        break;
                    case Upgrade.Type.SlowingBullet:
                        if (!effectProcess)
                            StartCoroutine(Slowling());
                        break;
                }                
            }
        }
    }

    /// <summary>
    /// Public entry for a push along the zombie's own backward direction. Unlike Knockback, it is
    /// not gated by effectProcess.
    /// </summary>
    public void KnockbackRef()
    {
        StartCoroutine(KnockbackR());
    }

    IEnumerator KnockbackR()
    {
        effectProcess = true;
        // Five frames of up to deltaTime * 25 each: at 60 fps about 0.42 units per frame, about
        // 2.1 units in all. Lower frame rates push farther.
        for (int i = 0; i < 5; i++)
        {
            transform.position = Vector3.MoveTowards(transform.position, transform.position - transform.forward, Time.deltaTime * 25);
            yield return null;
        }
        effectProcess = false;
    }

    /// <summary>
    /// Pushes along the player's facing for five frames: at 60 fps about 0.33 units per frame,
    /// about 1.7 units in all.
    /// </summary>
    IEnumerator Knockback()
    {
        effectProcess = true;
        for(int i = 0; i < 5; i++)
        {
            transform.position = Vector3.MoveTowards(transform.position, transform.position + player.transform.forward, Time.deltaTime * 20);
            yield return null;
            
        }
        aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
        effectProcess = false;
    }

    /// <summary>
    /// Runs after the bomb zombie's death: waits 1 second, swells to scale 2, throws the head,
    /// spawns the blast and damages the player within 3 units unless the mission is complete. It
    /// then deactivates the object, which also ends its Corpse coroutine.
    /// </summary>
    IEnumerator GExplosion()
    {
        effectProcess = true;
        yield return new WaitForSeconds(1);
        // Growth runs at 10 units per second, so from scale 1 it takes about 0.1 seconds; at scale
        // 2 or above it is skipped.
        while (transform.localScale.x < 2)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * 2, Time.deltaTime * 10);
            yield return null;
        }

        if (heads[headId].activeInHierarchy && !headDoll.activeInHierarchy)
        {
            heads[headId].SetActive(false);
            headDoll.transform.SetParent(null);
            headDoll.SetActive(true);
            headDoll.GetComponent<Rigidbody>().AddForce(Vector3.up * 12, ForceMode.Impulse);
            headDoll.GetComponent<Rigidbody>().AddTorque(player.forward * 3, ForceMode.Impulse);
        }
        Instantiate(greenExplosion, transform.position, greenExplosion.transform.rotation);
        if (!gController.missionComplete)
        {
            Collider[] colliders = Physics.OverlapSphere(transform.position, 3);
            foreach (Collider col in colliders)
            {
                if (col.CompareTag("Player"))
                {
                    col.GetComponent<PlayerController>().GetDamage();
                }
            }
        }
        gameObject.SetActive(false);
        effectProcess = false;
        gController.cameraController.OnShake();
    }

    /// <summary>
    /// Stuns a moving tank for 3 seconds, then resumes it if alive and still stopped. fatique is
    /// set only if the agent was moving when this started.
    /// </summary>
    IEnumerator Fatique()
    {
        if (agent.enabled && !agent.isStopped)
        {
            Instantiate(gController.stun, transform.position + Vector3.up + Vector3.up * transform.localScale.y, gController.stun.transform.rotation, transform);
            anim.SetBool("Run", false);
            agent.isStopped = true;
            fatique = true;
        }
        yield return new WaitForSeconds(3);
        if (currHp > 0 && agent.enabled && agent.isStopped)
        {
            aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
            fatique = false;
            agent.isStopped = false;
        }
    }

    /// <summary>
    /// Like GExplosion but with effects[2], and kills every zombie within 3 units through
    /// GetKillDamage. This zombie's collider is already off, so the sphere misses it.
    /// </summary>
    IEnumerator Explosion()
    {
        effectProcess = true;
        yield return new WaitForSeconds(1);
        while (transform.localScale.x < 2)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * 2, Time.deltaTime * 10);
            yield return null;
        }

        if (heads[headId].activeInHierarchy && !headDoll.activeInHierarchy)
        {
            heads[headId].SetActive(false);
            headDoll.transform.SetParent(null);
            headDoll.SetActive(true);
            headDoll.GetComponent<Rigidbody>().AddForce(Vector3.up * 12, ForceMode.Impulse);
            headDoll.GetComponent<Rigidbody>().AddTorque(player.forward * 3, ForceMode.Impulse);
        }

        Instantiate(effects[2], transform.position, effects[2].transform.rotation);
        Collider[] colliders = Physics.OverlapSphere(transform.position, 3);
        foreach (Collider col in colliders)
        {
            if (col.CompareTag("Zombie"))
            {
                col.GetComponent<ZombieController>().GetKillDamage();
            }
        }
        gameObject.SetActive(false);
        effectProcess = false;
        gController.cameraController.OnShake();
    }

    /// <summary>
    /// Halves walk speed and cuts animation speed to a third for 3 seconds: 3.5 becomes 1.75 and
    /// 0.7 about 0.23. The particles stop first and are destroyed 1.5 seconds later so they can
    /// fade.
    /// </summary>
    IEnumerator Slowling()
    {
        effectProcess = true;
        agent.speed = moveSpeed/2;
        anim.SetFloat("MoveSpeed", moveAnimSpeed / 3);
        GameObject slowEffect = Instantiate(effects[3], new Vector3(transform.position.x, 0, transform.position.z), effects[3].transform.rotation, transform);
        yield return new WaitForSeconds(3);
        slowEffect.GetComponent<ParticleSystem>().Stop();
        agent.speed = moveSpeed;
        anim.SetFloat("MoveSpeed", moveAnimSpeed);
        effectProcess = false;
        yield return new WaitForSeconds(1.5f);
        aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
        Destroy(slowEffect);
    }

    /// <summary>
    /// Frees the spawn slot at once, waits 3 seconds, then sinks 2 units at 2 units per second (1
    /// second) and deactivates.
    /// </summary>
    IEnumerator Corpse()
    {
        gController.canZombies++;
        aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
        yield return new WaitForSeconds(3);
        Vector3 sinkTarget = transform.position + Vector3.down * 2;
        while (transform.position.y > sinkTarget.y)
        {
            transform.position = Vector3.MoveTowards(transform.position, sinkTarget, Time.deltaTime * 2);
            yield return null;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits 2 seconds, adds the zombie back to the count, sets ressurector and fires the Res
    /// trigger. The revival itself happens in OnRessurect.
    /// </summary>
    IEnumerator Ressurection()
    {
        yield return new WaitForSeconds(2);
        aSource.PlayOneShot(gController.zombieFx[Random.Range(0, gController.zombieFx.Length)]);
        // The kill was already subtracted when hp hit zero, so a resurrection adds it back and
        // refreshes the kill mission until the boss has come.
        gController.countOfZombies++;
        if (gController.levelController.gameType == LevelGenerator.Type.KillAll && !gController.bossSpawn)
            gController.UpdateMission();
        ressurector = true;
        anim.SetTrigger("Res");
    }

    /// <summary>
    /// Brings the body back with 1 hp, so any later hit kills it; ressurector blocks a second rise.
    /// Does nothing once the mission is complete.
    /// </summary>
    public void OnRessurect()
    {
        if (gController.missionComplete)
            return;
        agent.enabled = true;
        anim.SetBool("Dead", false);
        GetComponent<Collider>().enabled = true;
        currHp = 1;
        agent.isStopped = false;
    }

    /// <summary>
    /// Restarts the agent only for a living zombie whose agent is enabled, which leaves dead and
    /// player-death-frozen zombies still.
    /// </summary>
    public void EnableAgent()
    {
        if(currHp > 0 && agent.enabled)
        {
            agent.isStopped = false;
        }
    }
}
