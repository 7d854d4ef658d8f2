/*
 * Drives the player character: it reads movement input each frame, applies it in FixedUpdate
 * through a CharacterController, turns toward an automatically chosen zombie, and fires, reloads
 * and dies in step with the shared GameController. Start loads the saved weapon and its upgrades
 * from PlayerPrefs, applies their boosts to the Animator and to local stats, and starts a
 * coroutine that picks a new target every half second. Shots, reload calls and footsteps are gated
 * by flags that are cleared when the action runs and set again by AttackDelay or by short
 * coroutines. Standing in a Mission trigger advances that object's progress in Update, and at 1
 * the step for the level's game type is completed. GetDamage and ZBall triggers either spend rage
 * on a knockback nova or end the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class PlayerController : MonoBehaviour
    {
        #region Variables

        CharacterController controller;
        GameController gController;
        Animator anim;
        RaycastHit targetHit;
        /// <summary>
        /// Pellets per shotgun shot; Start adds MaxShells upgrade values to it, so an upgrade value
        /// of 3 gives 8 pellets.
        /// </summary>
        int maxShells = 5;
        // Sounds
        AudioSource aSource;

        // Prefabs
        public GameObject antivirusNova;
        public GameObject nova;
        public GameObject mushroomExplosion;
        public GameObject zBallCloud;
        public GameObject punch;
        public GameObject reloadMagic;

        // Weapons
        public Weapon weapon;
        public FP_Input fp_input;
        /// <summary>
        /// Only weapons[0] is read here, and its first child is the spawn point for every bullet,
        /// whatever weapon is equipped.
        /// </summary>
        public GameObject[] weapons;
        /// <summary>
        /// Percent chance that a shot refills the magazine, compared against a 0..100 roll; Start
        /// sets it from an InstReload upgrade, and 0 means the check is skipped.
        /// </summary>
        float reloadChance;

        public GameObject missionBarPrefab;
        /// <summary>
        /// Scales how fast mission progress grows in Update: at 0.5 a zone takes 40 seconds, at 1.5
        /// about 13.3 seconds.
        /// </summary>
        float missionSpeed = 0.5f;
        /// <summary>
        /// Gates for shots, reload calls and footstep clouds: each is cleared when its action runs
        /// and set again by AttackDelay, ReloadDelay or StepDelay.
        /// </summary>
        bool canAttack = true;
        bool canReload = true;
        bool canStep = true;

        public GameObject stepCloud;
        public GameObject bullet;

        // Target
        public GameObject target;
        /// <summary>
        /// Maximum distance at which Target() will keep or pick a zombie.
        /// </summary>
        public float farRange;

        // Movement
        float x, y, side;
        /// <summary>
        /// Rounds left in the magazine, from 0 up to weapon.maxAmo; OnShot lowers it and the reload
        /// methods raise it.
        /// </summary>
        public int currAmo;
        /// <summary>
        /// Seconds to wait, with no target and a partial magazine, before Update fires the Reload
        /// trigger; OnShot sets it from the game's reload slider.
        /// </summary>
        public float reloadDelay;
        bool attack;
        /// <summary>
        /// True while the player stands inside the current mission trigger; OnTriggerExit and some
        /// completed steps clear it.
        /// </summary>
        private bool inZone;

        public bool die;
        /// <summary>
        /// When set, FixedUpdate skips movement, though Update still reads input.
        /// </summary>
        public bool stopControll;
        /// <summary>
        /// Last Mission trigger entered; leaving does not clear it, so Update can fade its tint
        /// back.
        /// </summary>
        GameObject missionObject;

        public Color[] missionMaterialColors;
        /*
        0 - normal
        1 - area
        2 - done
        3 - material color
        */
        public float speed;

        #endregion Variables

        #region Mono

        void Start()
        {
            aSource = GetComponent<AudioSource>();
            controller = GetComponent<CharacterController>();
            anim = GetComponent<Animator>();

            // Requires a scene object tagged GameController; its level data, weapon and upgrade
            // lists and UI are used throughout.
            gController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();

            // These modes and level 2 start at triple the default mission speed, before upgrades
            // add to it.
            if (gController.levelController.gameType == LevelGenerator.Type.DestroyTarget || gController.levelController.gameType == LevelGenerator.Type.RepairVeh || gController.levelController.level == 2)
            {
                missionSpeed = 1.5f;
            }

            // A missing "w_id" key returns -1, so a first run falls back to the first weapon.
            if (PlayerPrefs.GetInt("w_id", -1) < 0)
            {
                weapon = gController.weapons[0];
            }
            else
            {
                weapon = gController.weapons[PlayerPrefs.GetInt("w_id")];

                // Saved upgrades are a count under "w_u_c", then for each index i an upgrade index
                // under "w_u_"+i and its value under "w_u_"+i+"_v"; the loaded value replaces
                // whatever the upgrade held.
                for (int i = 0; i < PlayerPrefs.GetInt("w_u_c"); i++)
                {
                    weapon.upgrades.Add(gController.upgrades[PlayerPrefs.GetInt("w_u_" + i)]);
                    weapon.upgrades[i].value = PlayerPrefs.GetFloat("w_u_" + i + "_v");
                }
            }

            weapon.weaponModel.SetActive(true);

            anim.SetInteger("WeaponType", weapon.animType);

            gController.UpdateBulletIcons(weapon.bulletIcon);
            gController.bulletImpactPrefab.GetComponent<Image>().sprite = weapon.bulletCaseIcon;
            gController.weaponIcon.sprite = weapon.icon;

            // Each upgrade also fills the matching HUD icon slot, so upgradeIcons needs at least
            // as many entries as the weapon has upgrades.
            for (int i = 0; i < weapon.upgrades.Count; i++)
            {
                gController.upgradeIcons[i].sprite = weapon.upgrades[i].icon;

                switch (weapon.upgrades[i].boostType)
                {
                    case Upgrade.Type.AttackSpeed:
                        // Animator speed factors read the value as a percent: 120 gives 1.2.
                        anim.SetFloat("AttackSpeed", weapon.upgrades[i].value / 100f);
                        break;
                    case Upgrade.Type.ReloadSpeed:
                        anim.SetFloat("ReloadSpeed", weapon.upgrades[i].value / 100f);
                        break;
                    case Upgrade.Type.MaxAmo:
                        // Capacity and shell boosts add the raw value, while mission speed adds
                        // value/100, so 50 takes 0.5 to 1.0 and a zone then takes 20 seconds.
                        weapon.maxAmo += (int)weapon.upgrades[i].value;
                        break;
                    case Upgrade.Type.MissionSpeed:
                        missionSpeed += (weapon.upgrades[i].value / 100f);
                        break;
                    case Upgrade.Type.MaxShells:
                        maxShells += (int)weapon.upgrades[i].value;
                        break;
                    case Upgrade.Type.InstReload:
                        // A later InstReload upgrade overwrites an earlier one rather than adding
                        // to it.
                        reloadChance = weapon.upgrades[i].value;
                        break;
                }
            }

            // The target search keeps running for the component's life, every 0.5 seconds.
            StartCoroutine(SearcherTarget());

            // Filled only after the upgrade loop, so a MaxAmo boost starts full.
            currAmo = weapon.maxAmo;
            gController.UpdateBullets(weapon.maxAmo, currAmo);
        }

        void Update()
        {
            // Input is sampled every frame into fields, and FixedUpdate applies it.
            x = fp_input.MoveInput().x;
            y = fp_input.MoveInput().z;

            if (!die)
            {
                // Automatic reload counts down only while idle with no target and a partial
                // magazine; the Reload trigger fires on each frame where under 0.05 seconds
                // remain, until the delay passes zero.
                if (reloadDelay > 0f && target == null && currAmo < weapon.maxAmo)
                {
                    reloadDelay -= Time.deltaTime;

                    if (reloadDelay < 0.05f)
                    {
                        anim.SetTrigger("Reload");
                    }
                }

                if (missionObject)
                {
                    if (inZone && missionObject.GetComponent<InteractableObject>().missionProgress < 1f)
                    {
                        // A Lerp factor of deltaTime*8 closes about 13% of the gap per frame at 60
                        // fps, so the body eases to color 1 and the bar, the last child, to color
                        // 3.
                        missionObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(missionObject.GetComponent<Renderer>().material.GetColor("_TintColor"), missionMaterialColors[1], Time.deltaTime * 8f));
                        missionObject.transform.GetChild(missionObject.transform.childCount - 1).GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(missionObject.transform.GetChild(missionObject.transform.childCount - 1).GetComponent<Renderer>().material.GetColor("_TintColor"), missionMaterialColors[3], Time.deltaTime * 8f));
                        // Progress climbs from 0 to 1 by deltaTime/20 times missionSpeed per
                        // frame; at speed 1 that is 20 seconds.
                        missionObject.GetComponent<InteractableObject>().missionProgress += (Time.deltaTime / 20f) * missionSpeed;
                        // The bar spawned in OnTriggerEnter is appended as the last child of the
                        // mission object, so scaling the last child by progress grows it from
                        // nothing to full size.
                        missionObject.transform.GetChild(missionObject.transform.childCount - 1).localScale = Vector3.one * missionObject.GetComponent<InteractableObject>().missionProgress;

                        if (missionObject.GetComponent<InteractableObject>().missionProgress >= 1f)
                        {
                            // The step taken depends on the level's game type, and every case
                            // calls UpdateMission.
                            switch (gController.levelController.gameType)
                            {
                                case LevelGenerator.Type.RepairVeh:
                                    // Model children act as stages indexed by targets: the current
                                    // stage is hidden, the count drops, and the stage at the new
                                    // index is shown.
                                    missionObject.GetComponent<InteractableObject>().model.transform.GetChild(gController.targets).gameObject.SetActive(false);
                                    gController.targets--;
                                    missionObject.GetComponent<InteractableObject>().model.transform.GetChild(gController.targets).gameObject.SetActive(true);
                                    // When no targets remain, every listed zombie gets kill damage
                                    // and the mission is marked complete.
                                    if (gController.targets == 0)
                                    {
                                        for (int i = 0; i < gController.zombies.Count; i++)
                                        {
                                            gController.zombies[i].GetComponent<ZombieController>().GetKillDamage();
                                        }

                                        missionObject.GetComponent<InteractableObject>().effect.SetActive(true);
                                        gController.missionComplete = true;
                                    }
                                    gController.cameraController.OnShake();
                                    inZone = false;
                                    gController.UpdateMission();
                                    break;
                                // Holding the position finishes the mission at once and kills all
                                // listed zombies.
                                case LevelGenerator.Type.TakePos:
                                    missionObject.GetComponent<InteractableObject>().anim.SetTrigger("Start");
                                    Instantiate(nova, missionObject.GetComponent<InteractableObject>().effect.transform.position, nova.transform.rotation);
                                    for (int i = 0; i < gController.zombies.Count; i++)
                                    {
                                        gController.zombies[i].GetComponent<ZombieController>().GetKillDamage();
                                    }
                                    gController.missionComplete = true;
                                    gController.UpdateMission();
                                    break;
                                case LevelGenerator.Type.DestroyTarget:
                                    // Each destroyed target lowers the shared count, and the last
                                    // one ends the mission.
                                    Instantiate(mushroomExplosion, missionObject.transform.position + (Vector3.up / 2f), mushroomExplosion.transform.rotation);
                                    gController.targets--;
                                    if (gController.targets == 0)
                                    {
                                        for (int i = 0; i < gController.zombies.Count; i++)
                                        {
                                            gController.zombies[i].GetComponent<ZombieController>().GetKillDamage();
                                        }
                                        gController.missionComplete = true;
                                    }
                                    gController.cameraController.OnShake();
                                    inZone = false;
                                    gController.UpdateMission();
                                    // Destroy takes effect at the end of the frame, so the effect
                                    // check below can still reach this object.
                                    Destroy(missionObject);
                                    break;
                            }

                            // The flash and the optional effect run for every game type once
                            // progress reaches 1.
                            gController.OnFlash();

                            if (missionObject.GetComponent<InteractableObject>().effect)
                            {
                                missionObject.GetComponent<InteractableObject>().effect.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        // Outside the zone an unfinished object eases back to color 0 and a
                        // finished one to color 2, while the bar always eases to color 2.
                        if (missionObject.GetComponent<InteractableObject>().missionProgress < 1f)
                        {
                            missionObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(missionObject.GetComponent<Renderer>().material.GetColor("_TintColor"), missionMaterialColors[0], Time.deltaTime * 8f));
                        }
                        else
                        {
                            missionObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(missionObject.GetComponent<Renderer>().material.GetColor("_TintColor"), missionMaterialColors[2], Time.deltaTime * 8f));
                        }
                        missionObject.transform.GetChild(missionObject.transform.childCount - 1).GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(missionObject.transform.GetChild(missionObject.transform.childCount - 1).GetComponent<Renderer>().material.GetColor("_TintColor"), missionMaterialColors[2], Time.deltaTime * 8f));
                    }
                }
            }
        }
        private void FixedUpdate()
        {
            // Movement stops when dead, when time scale is below 1, or when stopControll is set.
            if (die || Time.timeScale < 1f || stopControll)
            {
                return;
            }

            Move(x, y);
        }

        #endregion Mono

        /// <summary>
        /// Moves on the world X/Z plane from the input, then either turns toward the run direction
        /// or faces the target, feeding Run, Speed, Attack and Side to the Animator.
        /// </summary>
        void Move(float h, float y)
        {
            Vector3 m = new Vector3(h, 0, y);

            // Called from FixedUpdate, where Time.deltaTime is the fixed step, so the distance per
            // step is speed times that step.
            controller.Move(m * speed * Time.deltaTime);

            anim.SetBool("Run", m.magnitude > 0.01f);
            // The added 0.001 keeps Speed above zero while standing still.
            anim.SetFloat("Speed", m.magnitude + 0.001f);

            if (target == null)
            {
                anim.SetFloat("Side", 0);
                // Facing turns at most 15 degrees per physics step, and only while moving, since
                // LookRotation needs a non-zero vector.
                if (anim.GetBool("Run"))
                {
                    Quaternion rotation = Quaternion.LookRotation(m);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, 15f);
                }
                anim.SetBool("Attack", false);
            }
            else
            {
                // With a target the body faces it whatever the input is; attack is switched on
                // only with ammo and while not reloading.
                Quaternion rotation = Quaternion.LookRotation(target.transform.position - transform.position);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, 15f);

                if (currAmo > 0 && !anim.GetBool("Reload"))
                {
                    anim.SetBool("Attack", true);
                }

                // Side eases toward the X part of the transformed input, with its sign flipped
                // when that input has positive Z. With identity rotation and input (1,0,0), Z is
                // 0, so Side moves toward 1 at 2 per unscaled second and gets there in 0.5
                // seconds.
                if (transform.TransformDirection(m).normalized.z > 0)
                {
                    side = Mathf.MoveTowards(side, -transform.TransformDirection(m).normalized.x, Time.unscaledDeltaTime * 2f);
                }
                else
                {
                    side = Mathf.MoveTowards(side, transform.TransformDirection(m).normalized.x, Time.unscaledDeltaTime * 2f);
                }
                anim.SetFloat("Side", side);
            }
        }

        /// <summary>
        /// Fires at the current target; ignored with an empty magazine, no target, a closed attack
        /// gate, or after death.
        /// </summary>
        public void OnShot()
        {
            if (currAmo <= 0 || target == null || !canAttack || die)
            {
                return;
            }

            // A positive reload slider value sets how long the player must stay idle before Update
            // starts an automatic reload.
            if (gController.reloadSlider.value > 0f)
            {
                reloadDelay = gController.reloadSlider.value;
            }
            // Further shots are blocked until AttackDelay runs.
            canAttack = false;

            Instantiate(weapon.flash, weapon.weaponModel.transform.GetChild(0).position, weapon.weaponModel.transform.GetChild(0).rotation, weapon.weaponModel.transform.GetChild(0));
            aSource.PlayOneShot(weapon.shotAudio);

            if (weapon.type == Weapon.Type.Shotgun)
            {
                // Each pellet aims from a point up to 1.45 units off on X and Z, which spreads the
                // pellets around the target; 90 degrees on X is added to each bullet's facing.
                for (int i = 0; i < maxShells; i++)
                {
                    Quaternion rotation = Quaternion.LookRotation(target.transform.position - (transform.position + new Vector3(Random.Range(-1.45f, 1.45f), 0, Random.Range(-1.45f, 1.45f))));
                    rotation.eulerAngles += new Vector3(90, 0, 0);
                    GameObject bull = Instantiate(bullet, weapons[0].transform.GetChild(0).position, rotation);

                    // Each upgrade is rolled on its own: with value 30 it qualifies when a 0..100
                    // roll is at most 30. One qualifying bullet boost is then picked uniformly,
                    // and this shotgun list leaves out DoubleDamage.
                    List<int> safeBoosts = new List<int>();

                    for (int b = 0; b < weapon.upgrades.Count; b++)
                    {
                        if (Random.Range(0f, 100f) <= weapon.upgrades[b].value)
                        {
                            switch (weapon.upgrades[b].boostType)
                            {
                                case Upgrade.Type.Knockback:
                                case Upgrade.Type.Headshot:
                                case Upgrade.Type.Stun:
                                case Upgrade.Type.ExplosionBullet:
                                case Upgrade.Type.SlowingBullet:
                                case Upgrade.Type.PiercingBullets:
                                    safeBoosts.Add(b);
                                    break;
                            }
                        }
                    }

                    if (safeBoosts.Count > 0)
                    {
                        bull.GetComponent<Bullet>().upgrade = weapon.upgrades[safeBoosts[Random.Range(0, safeBoosts.Count)]];
                    }
                }
            }
            else
            {
                Quaternion rotation = Quaternion.LookRotation(target.transform.position - transform.position);
                rotation.eulerAngles += new Vector3(90, 0, 0);
                GameObject bull = Instantiate(bullet, weapons[0].transform.GetChild(0).position, rotation);

                List<int> safeBoosts = new List<int>();

                // Single shots use the same roll but may also pick DoubleDamage, which adds a
                // second muzzle flash.
                for (int b = 0; b < weapon.upgrades.Count; b++)
                {
                    if (Random.Range(0f, 100f) <= weapon.upgrades[b].value)
                    {
                        switch (weapon.upgrades[b].boostType)
                        {
                            case Upgrade.Type.Knockback:
                            case Upgrade.Type.Headshot:
                            case Upgrade.Type.Stun:
                            case Upgrade.Type.ExplosionBullet:
                            case Upgrade.Type.SlowingBullet:
                            case Upgrade.Type.PiercingBullets:
                            case Upgrade.Type.DoubleDamage:
                                safeBoosts.Add(b);
                                break;
                        }
                    }
                }

                if (safeBoosts.Count > 0)
                {
                    bull.GetComponent<Bullet>().upgrade = weapon.upgrades[safeBoosts[Random.Range(0, safeBoosts.Count)]];
                }

                if (bull.GetComponent<Bullet>().upgrade.boostType == Upgrade.Type.DoubleDamage)
                {
                    Instantiate(weapon.doubleFlash, weapon.weaponModel.transform.GetChild(0).position, weapon.weaponModel.transform.GetChild(0).rotation, weapon.weaponModel.transform.GetChild(0));
                }
            }

            // BulletImpact receives the count from before this shot is taken off.
            gController.BulletImpact(currAmo, weapon.maxAmo);

            currAmo--;

            gController.UpdateBullets(weapon.maxAmo, currAmo);

            // An InstReload roll can refill the magazine right after the shot, and its sound is
            // skipped once gameplay has ended.
            if (reloadChance > 0 && Random.Range(0f, 100f) <= reloadChance)
            {
                Instantiate(reloadMagic, transform.position + Vector3.up, reloadMagic.transform.rotation, transform);
                if (!gController.endGameplay)
                {
                    aSource.PlayOneShot(weapon.reloadAudio);
                }
                currAmo = weapon.maxAmo;

                gController.UpdateBullets(weapon.maxAmo, currAmo);
            }

            // Reaching zero rounds starts the Reload animation unless one is already running.
            if (currAmo < 1 && !anim.GetBool("Reload"))
            {
                anim.SetTrigger("Reload");
            }
        }

        public void AttackDelay()
        {
            canAttack = true;
        }
        /// <summary>
        /// Reopens the reload gate 0.05 seconds later, so repeated reload calls within that window
        /// are dropped.
        /// </summary>
        IEnumerator ReloadDelay()
        {
            yield return new WaitForSeconds(0.05f);

            canReload = true;
        }
        /// <summary>
        /// Refills the whole magazine at once and ends the Reload state.
        /// </summary>
        public void OnReload()
        {
            if (!canReload)
            {
                return;
            }

            if (!gController.endGameplay)
            {
                aSource.PlayOneShot(weapon.reloadAudio);
            }
            StartCoroutine(ReloadDelay());
            canReload = false;
            currAmo = weapon.maxAmo;

            anim.SetBool("Reload", false);
            gController.UpdateBullets(weapon.maxAmo, currAmo);
        }
        /// <summary>
        /// Adds one shell per accepted call, capped at maxAmo, and stops attacking while loading.
        /// The Reload state ends only once full, so a 5-shell gun at 2 needs three accepted calls.
        /// </summary>
        public void OnShotgunReload()
        {
            if (!canReload)
            {
                return;
            }

            if (!gController.endGameplay)
            {
                aSource.PlayOneShot(weapon.reloadAudio);
            }
            anim.SetBool("Attack", false);
            StartCoroutine(ReloadDelay());
            canReload = false;

            currAmo++;
            if (currAmo > weapon.maxAmo)
            {
                currAmo = weapon.maxAmo;
            }

            gController.UpdateBullets(weapon.maxAmo, currAmo);

            if (currAmo == weapon.maxAmo)
            {
                anim.SetBool("Reload", false);
            }
        }

        /// <summary>
        /// Reverses the death flags and input shutdown set by GetDamage or a ZBall hit, and reopens
        /// gameplay.
        /// </summary>
        public void Ressurect()
        {
            fp_input.UseMobileInput = true;
            fp_input.mobileInputs.moveJoystick.Enable(true);
            canAttack = true;
            die = false;
            gController.endGameplay = false;
        }

        #region Dops

        /// <summary>
        /// Ignored once dead or after gameplay has ended. With rage active the hit is absorbed
        /// instead: the rage bar is reset, a nova spawns and every Zombie-tagged collider within
        /// 4.5 units is knocked back.
        /// </summary>
        public void GetDamage()
        {
            if (die)
            {
                return;
            }

            if (gController.endGameplay)
            {
                return;
            }

            if (gController.rage)
            {
                gController.rageBar.fillAmount = 0.001f;
                Instantiate(antivirusNova, transform.position + Vector3.up, antivirusNova.transform.rotation);
                var hits = Physics.OverlapSphere(transform.position, 4.5f);
                foreach (var hit in hits)
                {
                    if (hit.CompareTag("Zombie"))
                    {
                        hit.GetComponent<ZombieController>().KnockbackRef();
                    }
                }
                return;
            }

            // Otherwise the player dies: input and joystick are disabled, pending movement is
            // cleared and the target is dropped before GameController.EndGame runs.
            fp_input.UseMobileInput = false;
            x = 0;
            y = 0;
            fp_input.mobileInputs.moveJoystick.Enable(false);
            canAttack = false;
            target = null;
            die = true;

            // Integer Random.Range excludes its maximum, so DeadType is 0 to 4.
            anim.SetInteger("DeadType", Random.Range(0, 5));
            anim.SetBool("Dead", true);

            gController.EndGame();
        }

        /// <summary>
        /// Picks a target, waits 0.5 seconds, then starts a new copy of itself rather than looping;
        /// while dead no search is made.
        /// </summary>
        IEnumerator SearcherTarget()
        {
            if (!die)
            {
                target = Target();
            }
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(SearcherTarget());
        }

        /// <summary>
        /// A zombie qualifies when it is within farRange, has hp above zero and a visible renderer,
        /// and a linecast from 1 unit above the player to 1 unit above it first hits its own
        /// collider.
        /// </summary>
        GameObject Target()
        {
            bool isTarget = false;

            GameObject oldTarget = target;

            // The current target is kept only if it still qualifies, and the scan below can still
            // swap it for a nearer one.
            if (target != null)
            {
                if (Vector3.Distance(transform.position, target.transform.position) < farRange)
                {
                    if (target.GetComponent<ZombieController>().currHp > 0)
                    {
                        if (target.GetComponentInChildren<Renderer>().isVisible)
                        {
                            // The mask -1025 clears only bit 10, so every layer except layer 10 is
                            // tested.
                            if (Physics.Linecast(transform.position + Vector3.up, target.transform.position + Vector3.up, out targetHit, -1025))
                            {
                                if (targetHit.collider == target.GetComponent<Collider>())
                                {
                                    isTarget = true;
                                }
                            }
                        }
                    }
                }

                if (!isTarget)
                {
                    target = null;
                }
            }

            // Keeps the nearest qualifying zombie: a kept target 8 units away loses to a
            // qualifying zombie 5 units away.
            foreach (var zomb in gController.zombies)
            {
                if (Vector3.Distance(transform.position, zomb.transform.position) < farRange)
                {
                    if (zomb.GetComponent<ZombieController>().currHp > 0)
                    {
                        if (zomb.GetComponentInChildren<Renderer>().isVisible)
                        {
                            if (Physics.Linecast(transform.position + Vector3.up, zomb.transform.position + Vector3.up, out targetHit, -1025))
                            {
                                if (targetHit.collider == zomb.GetComponent<Collider>())
                                {
                                    if (target == null || Vector3.Distance(transform.position, zomb.transform.position) < Vector3.Distance(transform.position, target.transform.position))
                                    {
                                        target = zomb;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Having no target also stops the attack animation, while a chosen target shows its
            // icon.
            if (target == null)
            {
                anim.SetBool("Attack", false);
            }
            else
            {
                target.GetComponent<ZombieController>().targetIcon.gameObject.SetActive(true);
            }

            // A target that was replaced or lost has its icon dismissed through OnDead.
            if (oldTarget != target && oldTarget != null)
            {
                oldTarget.GetComponent<ZombieController>().targetIcon.OnDead();
            }

            return target;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Mission"))
            {
                // The progress bar is spawned only the first time this object is entered, while
                // its progress is still 0. Re-entering resumes its progress, and switching zones
                // leaves the old zone's progress, and its bar, on its own object.
                if (missionObject != other.gameObject)
                {
                    missionObject = other.gameObject;
                    if (other.GetComponent<InteractableObject>().missionProgress == 0)
                        Instantiate(missionBarPrefab, other.transform.position, other.transform.rotation, other.transform);
                }

                inZone = true;
            }

            // A ZBall hit always spawns an effect: a cloud when it carries a ParticleSystem, which
            // is stopped, and a punch otherwise. It then follows the same rage and death rules as
            // GetDamage, with DeadType fixed at 2.
            if (other.CompareTag("ZBall"))
            {
                if (other.GetComponent<ParticleSystem>())
                {
                    other.GetComponent<ParticleSystem>().Stop();
                    Instantiate(zBallCloud, transform.position + Vector3.up, Quaternion.identity);
                }
                else
                {
                    Instantiate(punch, transform.position + Vector3.up * 2.1f, Quaternion.identity);
                }

                if (!die)
                {
                    if (gController.endGameplay)
                    {
                        return;
                    }

                    if (gController.rage)
                    {
                        gController.rageBar.fillAmount = 0.001f;
                        Instantiate(antivirusNova, transform.position + Vector3.up, antivirusNova.transform.rotation);
                        var hits = Physics.OverlapSphere(transform.position, 4.5f);
                        foreach (var hit in hits)
                        {
                            if (hit.CompareTag("Zombie"))
                            {
                                hit.GetComponent<ZombieController>().KnockbackRef();
                            }
                        }
                        return;
                    }
                    fp_input.UseMobileInput = false;

                    x = 0;
                    y = 0;

                    fp_input.mobileInputs.moveJoystick.Enable(false);
                    canAttack = false;
                    target = null;
                    die = true;

                    anim.SetInteger("DeadType", 2);
                    anim.SetBool("Dead", true);

                    gController.EndGame();
                }
            }
        }

        /// <summary>
        /// Leaving a Mission trigger pauses progress; missionObject stays set so its tint fades
        /// back.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Mission"))
            {
                inZone = false;
            }
        }

        /// <summary>
        /// Spawns a step cloud at most once per 0.1 seconds and never while dead.
        /// </summary>
        public void FootStep()
        {
            if (canStep && !die)
            {
                canStep = false;
                Instantiate(stepCloud, transform.position, transform.rotation);

                StartCoroutine(StepDelay());
            }
        }
        IEnumerator StepDelay()
        {
            yield return new WaitForSeconds(0.1f);
            canStep = true;
        }

        #endregion Dops
    }
