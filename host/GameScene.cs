/*
 * Registers builders for the Loader and Game scenes with SceneManager, and builds the Game scene
 * object by object. Make first creates the inactive templates root and the GameController object.
 * It then calls the builders in a fixed order: effects before anything that fetches them by name,
 * the player before the camera that targets it, the zombies before the level whose nests copy
 * them, and the canvas last. Every builder writes into the shared gc. Templates are parented to
 * the inactive root, while live scene objects sit at the top level.
 */
using System;
using System.Collections.Generic;
using CompleteProject;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>Registers the game's two scenes with the stand-in SceneManager.</summary>
    public static class Scenes
    {
        public static void Register()
        {
            // Each Game build creates a new GameScene, so the effects dictionary and the other
            // fields start empty every time.
            SceneManager.Register("Loader", BuildLoader);
            SceneManager.Register("Game", () => new GameScene().Make());
        }

        /// <summary>Loader: a Canvas with a Text loadText and the Loader script.</summary>
        static void BuildLoader()
        {
            var canvas = Ui("Canvas", null, typeof(Canvas), typeof(Loader));
            canvas.GetComponent<Loader>().loadText = Label("loadText", canvas);
        }
    }

    /// <summary>
    /// The Game scene as its scene file would hold it: the controller, the arena with its pieces,
    /// the player, the camera with the crates, the canvas, and the templates under one inactive root.
    /// </summary>
    sealed partial class GameScene
    {
        /// <summary>
        /// An inactive root that holds every template built here; Make creates it first because
        /// Effect, Piece, Nest and Zombie parent to it.
        /// </summary>
        GameObject templates;
        GameController gc;
        PlayerController pc;
        /// <summary>
        /// The six regular zombie templates in id order; Nest copies all of them and Walkers keeps
        /// only index 0.
        /// </summary>
        GameObject[] zombieKinds;
        /// <summary>
        /// Filled by MakeEffects and Effect, and read by name in MakePlayer, Zombie and
        /// MakeZombies. A name read before it is stored throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();

        public void Make()
        {
            templates = Inactive(new GameObject("Templates"));
            // Tagged GameController; its Purchaser is handed to gc for the menu's purchase
            // buttons.
            var control = new GameObject("GameController", typeof(GameController), typeof(Purchaser), typeof(AudioSource)) { tag = "GameController" };
            gc = control.GetComponent<GameController>();
            gc.purchaser = control.GetComponent<Purchaser>();
            gc.musicSource = Obj("Music", null, Vector3.zero, typeof(AudioSource), typeof(AudioSettings)).GetComponent<AudioSource>();
            gc.uiSource = Obj("UISound", null, Vector3.zero, typeof(AudioSource), typeof(AudioSettings)).GetComponent<AudioSource>();
            gc.menuParticles = Obj("MenuParticles", null, Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            gc.zombieFx = Sounds("growl0", "growl1", "growl2");
            gc.bulletFx = Sounds("hit0", "hit1");
            gc.music = Sounds("play", "boss", "win", "loss", "change");
            gc.interfaceFx = Sounds("click", "upgrade", "entry");
            // Five rarity colours, starting with white at index 0.
            gc.RareColors = new[] { Color.white, new Color(0.3f, 1, 0.3f), new Color(0.3f, 0.5f, 1), new Color(0.7f, 0.3f, 1), new Color(1, 0.6f, 0.1f) };
            gc.fogColors = new[] { new Color(0.5f, 0.6f, 0.7f), new Color(0.6f, 0.5f, 0.4f), new Color(0.4f, 0.6f, 0.5f) };
            gc.ambientColors = new[] { new Color(0.5f, 0.5f, 0.5f), new Color(0.6f, 0.3f, 0.3f), new Color(0.25f, 0.25f, 0.3f), new Color(0.8f, 0.2f, 0.2f) };

            // Effects come first because MakePlayer and Zombie look them up by name.
            MakeEffects();
            MakePlayer();
            // Scripts wake in the order they are made: the camera takes its offset from the player
            // before the level moves the player to the day's start.
            MakeCamera();
            // MakeZombies must come before MakeLevel, whose nests copy zombieKinds.
            MakeZombies();
            MakeLevel();
            MakeCanvas();
        }

        /// <summary>An effect template: it carries a GarbageDestroyer so it goes.</summary>
        GameObject Effect(string name, params Type[] components)
        {
            var g = Obj(name, templates, Vector3.zero, components);
            // Every effect template gets a GarbageDestroyer. A repeated name would overwrite the
            // earlier dictionary entry.
            g.AddComponent<GarbageDestroyer>();
            effects[name] = g;
            return g;
        }

        void MakeEffects()
        {
            foreach (var name in new[] { "Blood", "BloodSpray", "Headshot", "Knockback", "Blast", "Stun", "Emerge", "Flash",
                "DoubleFlash", "Nova", "AntivirusNova", "MushroomExplosion", "ZBallCloud", "Punch", "ReloadMagic", "StepCloud",
                "BossHole", "CrateBurst" })
                Effect(name);
            // Slowing is stored without Effect, so unlike the others it has no GarbageDestroyer.
            effects["Slowing"] = Obj("Slowing", templates, Vector3.zero, typeof(ParticleSystem));
            gc.stun = effects["Stun"];
            gc.bossHole = effects["BossHole"];
            gc.greenExplosion = effects["CrateBurst"];
            // The Antivirus object and the player share the same AntivirusNova template.
            gc.antivirus = Obj("Antivirus", templates, Vector3.zero, typeof(Antivirus));
            gc.antivirus.GetComponent<Antivirus>().antivirusNova = effects["AntivirusNova"];
        }

        void MakePlayer()
        {
            var player = Obj("Player", null, Vector3.zero, typeof(PlayerController), typeof(CharacterController),
                typeof(Animator), typeof(AudioSource), typeof(FP_Input));
            player.tag = "Player";
            gc.player = player;
            pc = player.GetComponent<PlayerController>();
            player.GetComponent<CharacterController>().radius = 0.4f;
            var gun = Obj("Gun", player, new Vector3(0, 1, 0.3f));
            Obj("Muzzle", gun, new Vector3(0, 0, 0.6f));
            pc.weapons = new[] { gun };
            Obj("Body", player, Vector3.zero, typeof(MeshRenderer));
            pc.fp_input = player.GetComponent<FP_Input>();
            pc.speed = 5;
            pc.farRange = 10;
            pc.missionMaterialColors = new[] { new Color(0.5f, 0.5f, 0.5f), new Color(1, 0.9f, 0.2f), new Color(0.2f, 1, 0.2f), new Color(1, 1, 1) };
            pc.antivirusNova = effects["AntivirusNova"];
            pc.nova = effects["Nova"];
            pc.mushroomExplosion = effects["MushroomExplosion"];
            pc.zBallCloud = effects["ZBallCloud"];
            pc.punch = effects["Punch"];
            pc.reloadMagic = effects["ReloadMagic"];
            pc.stepCloud = effects["StepCloud"];
            pc.missionBarPrefab = Obj("MissionBar", templates, Vector3.zero, typeof(MeshRenderer));
            // The mission bar template starts at scale zero.
            pc.missionBarPrefab.transform.localScale = Vector3.zero;

            var bullet = Obj("Bullet", templates, Vector3.zero, typeof(Rigidbody), typeof(SphereCollider), typeof(TrailRenderer), typeof(Bullet), typeof(GarbageDestroyer));
            bullet.tag = "Bullet";
            bullet.layer = 10;
            bullet.GetComponent<Rigidbody>().useGravity = false;
            bullet.GetComponent<SphereCollider>().radius = 0.1f;
            bullet.GetComponent<Bullet>().speed = 10;
            // The bullet carries a neutral upgrade named none with empty conflict lists.
            bullet.GetComponent<Bullet>().upgrade = new Upgrade { name = "none", conflictUpgrades = new Upgrade.Type[0], conflictWeapon = new Weapon.Type[0] };
            bullet.GetComponent<GarbageDestroyer>().delay = 2;
            pc.bullet = bullet;

            var anim = player.GetComponent<Animator>();
            // Both speed floats start at 1, and the Attack and Reload clips name them as their
            // speedParameter.
            anim.SetFloat("AttackSpeed", 1);
            anim.SetFloat("ReloadSpeed", 1);
            // Attack loops every 0.4: OnShot fires at 0.05 and AttackDelay at the end. Run loops
            // every 0.6 and fires FootStep at 0.3 and 0.6.
            var attack = Clip("Attack", 0.4f, true, (0.05f, "OnShot"), (0.4f, "AttackDelay"));
            attack.speedParameter = "AttackSpeed";
            anim.clips.Add(attack);
            anim.clips.Add(Clip("Run", 0.6f, true, (0.3f, "FootStep"), (0.6f, "FootStep")));

            // Parallel arrays indexed by weapon id: Pistol holds 8 and is available from level 0,
            // Shotgun holds 5 from level 3, Machinegun holds 20 from level 6.
            var names = new[] { "Pistol", "Shotgun", "Machinegun" };
            var magazines = new[] { 8, 5, 20 };
            var levels = new[] { 0, 3, 6 };
            gc.weapons = new Weapon[3];
            for (int i = 0; i < 3; i++)
            {
                // Each weapon model is a hidden child of the player with its own Muzzle 0.5 ahead.
                var model = Inactive(Obj(names[i] + "Model", player, new Vector3(0.3f, 1, 0.3f)));
                Obj("Muzzle", model, new Vector3(0, 0, 0.5f));
                // type is the loop index cast to Weapon.Type, and dropChance falls 3, 2, 1 across
                // the three weapons.
                gc.weapons[i] = new Weapon
                {
                    name = names[i], id = i, type = (Weapon.Type)i, maxAmo = magazines[i], dropChance = 3 - i, animType = i,
                    minLevel = levels[i], weaponModel = model, flash = effects["Flash"], doubleFlash = effects["DoubleFlash"],
                    icon = Sprite(names[i]), bulletIcon = Sprite(names[i] + "Bullet"), bulletCaseIcon = Sprite(names[i] + "Case"),
                    shotAudio = Sound(names[i] + "Shot"), reloadAudio = Sound(names[i] + "Reload"),
                };
                // The shotgun loads shell by shell; the others refill the magazine at the end.
                var reload = i == 1
                    ? Clip("Reload", 0.4f, true, (0.35f, "OnShotgunReload"))
                    : Clip("Reload", 1f, false, (1f, "OnReload"));
                // All three reload clips share the parameter Reload and differ only by WeaponType
                // value, 0 to 2 as the weapon index; ReloadSpeed scales them.
                reload.intParameter = "WeaponType";
                reload.intValue = i;
                reload.speedParameter = "ReloadSpeed";
                anim.clips.Add(reload);
            }

            // Built in the order Enum.GetValues returns, which is sorted by value. id is that
            // position, and the lines after the loop look entries up by (int)kind.
            var kinds = (Upgrade.Type[])Enum.GetValues(typeof(Upgrade.Type));
            gc.upgrades = new Upgrade[kinds.Length];
            for (int i = 0; i < kinds.Length; i++)
            {
                var kind = kinds[i];
                // Every upgrade has drop chance 1 from level 1 unless raised below. MaxShells
                // excludes Pistol and Machinegun, DoubleDamage excludes Shotgun, and the rest
                // exclude no weapon.
                gc.upgrades[i] = new Upgrade
                {
                    name = kind.ToString(), id = i, boostType = kind, icon = Sprite(kind.ToString()), dropChance = 1, minLevel = 1,
                    // Speeds are percentages of the animator speed, magazines and shells whole
                    // counts; the rest are percent chances per shot.
                    multiplier = kind == Upgrade.Type.AttackSpeed || kind == Upgrade.Type.ReloadSpeed ? 10
                        : kind == Upgrade.Type.MaxAmo || kind == Upgrade.Type.MaxShells ? 0.1f : 1,
                    conflictUpgrades = new Upgrade.Type[0],
                    conflictWeapon = kind == Upgrade.Type.MaxShells ? new[] { Weapon.Type.Pistol, Weapon.Type.Machinegun }
                        : kind == Upgrade.Type.DoubleDamage ? new[] { Weapon.Type.Shotgun } : new Weapon.Type[0],
                };
            }
            // Two kinds unlock later: ExplosionBullet at level 5 and InstReload at level 10.
            gc.upgrades[(int)Upgrade.Type.ExplosionBullet].minLevel = 5;
            gc.upgrades[(int)Upgrade.Type.InstReload].minLevel = 10;
        }

        void MakeCamera()
        {
            var rig = Obj("CameraRig", null, Vector3.zero);
            // The camera sits 12 up and 8 back in its rig and targets gc.player, so MakePlayer
            // must run first.
            var cam = Obj("Camera", rig, new Vector3(0, 12, -8), typeof(CameraController));
            gc.cameraController = cam.GetComponent<CameraController>();
            gc.cameraController.target = gc.player.transform;
            gc.cameraController.gameController = gc;
            gc.cameraController.speed = 20;
            // The crate holder is a child of the camera, 10 down and 10 ahead, so the crates
            // follow the view.
            var holder = Obj("Crates", cam, new Vector3(0, -10, 10), typeof(Animator));
            gc.crates = new Transform[3];
            for (int i = 0; i < 3; i++)
            {
                // (i - 1) * 2 spaces the crates at x -2, 0 and 2.
                var crate = Obj("Crate" + i, holder, new Vector3((i - 1) * 2, 0, 0), typeof(Animator), typeof(AnimRef));
                crate.GetComponent<AnimRef>().gController = gc;
                var anim = crate.GetComponent<Animator>();
                anim.triggers.Add("Open");
                // The Crate buttons set this Open trigger; the clip fires OnShake at 0.3 and
                // Explosion at 0.6.
                anim.clips.Add(Clip("Open", 1, false, (0.3f, "OnShake"), (0.6f, "Explosion")));
                // Each crate has three hidden variants.
                for (int v = 0; v < 3; v++) Inactive(Obj("Variant" + v, crate, Vector3.zero, typeof(MeshRenderer)));
                gc.crates[i] = crate.transform;
            }
            Inactive(Obj("LootLight", cam, Vector3.zero, typeof(Light)));
        }

        /// <summary>A zombie or boss: body parts, a head doll under a head pivot, an aim marker.</summary>
        GameObject Zombie(string name, int id, ZombieController.zombieType type, int minLevel, int bornChance, GameObject greenExplosion)
        {
            var z = Obj(name, templates, Vector3.zero, typeof(ZombieController), typeof(Animator), typeof(NavMeshAgent), typeof(AudioSource), typeof(BoxCollider));
            z.tag = "Zombie";
            var box = z.GetComponent<BoxCollider>();
            // A collider 0.8 by 2 by 0.8, centred at height 1 so its base meets the ground.
            box.center = new Vector3(0, 1, 0);
            box.size = new Vector3(0.8f, 2, 0.8f);
            z.GetComponent<NavMeshAgent>().stoppingDistance = 1.5f;
            var anim = z.GetComponent<Animator>();
            anim.SetFloat("MoveSpeed", 1);
            // GetDamage has a half-second clip that ends with EnableAgent; Res ends with
            // OnRessurect.
            anim.triggers.AddRange(new[] { "Res", "GetDamage" });
            anim.clips.Add(Clip("Attack", 1, true, (0.5f, "OnAttack")));
            anim.clips.Add(Clip("Emerge", 1, false, (1f, "EmergeProcess")));
            anim.clips.Add(Clip("Res", 1, false, (1f, "OnRessurect")));
            anim.clips.Add(Clip("GetDamage", 0.5f, false, (0.5f, "EnableAgent")));

            var zc = z.GetComponent<ZombieController>();
            // Two hidden variants of each part, each with its own mesh named after it, for example
            // Head0 and Head1.
            GameObject[] Parts(string part) => Array.ConvertAll(new[] { 0, 1 }, i =>
            {
                var p = Inactive(Obj(part + i, z, new Vector3(0, 1, 0), typeof(SkinnedMeshRenderer)));
                p.GetComponent<SkinnedMeshRenderer>().sharedMesh = Mesh(part + i);
                return p;
            });
            zc.heads = Parts("Head");
            zc.bodys = Parts("Body");
            zc.legs = Parts("Legs");
            // The head doll hangs from a pivot at height 1.7, starts hidden, and has its
            // GarbageDestroyer marked as a head.
            var pivot = Obj("HeadPivot", z, new Vector3(0, 1.7f, 0));
            zc.headDoll = Inactive(Obj("HeadDoll", pivot, Vector3.zero, typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody), typeof(GarbageDestroyer)));
            zc.headDoll.GetComponent<GarbageDestroyer>().head = true;
            zc.targetIcon = Inactive(Obj("TargetIcon", z, new Vector3(0, 2.3f, 0), typeof(TargetIconController))).GetComponent<TargetIconController>();
            zc.zombieId = id;
            zc.type = type;
            zc.minLevel = minLevel;
            zc.bornChance = bornChance;
            zc.greenExplosion = greenExplosion;
            // The Slowing entry has no GarbageDestroyer, unlike the other three.
            zc.effects = new[] { effects["Headshot"], effects["Knockback"], effects["Blast"], effects["Slowing"] };
            zc.bloods = new[] { effects["Blood"], effects["BloodSpray"] };
            return z;
        }

        void MakeZombies()
        {
            // The spit ball is an effect template tagged ZBall: a trigger sphere with radius 0.3,
            // no gravity and a GarbageDestroyer delay of 3.
            var spit = Effect("Spit", typeof(SphereCollider), typeof(ParticleSystem), typeof(Rigidbody));
            spit.tag = "ZBall";
            spit.GetComponent<SphereCollider>().isTrigger = true;
            spit.GetComponent<SphereCollider>().radius = 0.3f;
            spit.GetComponent<Rigidbody>().useGravity = false;
            spit.GetComponent<GarbageDestroyer>().delay = 3;

            var emerge = effects["Emerge"];
            // Ids 0 to 5 match the array indices. Spitter gets the spit template and Bomber the
            // Blast effect as greenExplosion, and the others get Emerge.
            zombieKinds = new[]
            {
                Zombie("Walker", 0, ZombieController.zombieType.walk, 1, 10, emerge),
                Zombie("Runner", 1, ZombieController.zombieType.run, 3, 6, emerge),
                Zombie("Spitter", 2, ZombieController.zombieType.distance, 4, 4, spit),
                Zombie("Tank", 3, ZombieController.zombieType.tank, 6, 3, emerge),
                Zombie("Bomber", 4, ZombieController.zombieType.bomb, 5, 4, effects["Blast"]),
                Zombie("Crawler", 5, ZombieController.zombieType.nolegs, 3, 5, emerge),
            };
            // Parallel to zombieKinds: Runner is fastest at 3.5 and Crawler slowest at 1.
            var speeds = new[] { 1.5f, 3.5f, 2f, 1.5f, 2.5f, 1f };
            for (int i = 0; i < zombieKinds.Length; i++) zombieKinds[i].GetComponent<ZombieController>().moveSpeed = speeds[i];

            // The Emerger is kept out of zombieKinds, so no nest copies it; only two bosses
            // receive it.
            var emerger = Zombie("Emerger", 0, ZombieController.zombieType.walk, 1, 1, emerge);
            emerger.GetComponent<ZombieController>().emerge = true;

            var bomb = Obj("BombCircle", templates, Vector3.zero, typeof(BombCircle));
            // The bomb circle template starts at a tenth of full scale.
            bomb.transform.localScale = Vector3.one * 0.1f;
            var circle = bomb.GetComponent<BombCircle>();
            circle.explosion = effects["Blast"];
            circle.timer = Obj("Timer", bomb, Vector3.zero, typeof(MeshRenderer));
            circle.speed = 0.5f;
            circle.barColor = Color.red;

            // Boss ids run 2 to 5 with minimum levels 5, 10, 15 and 20. Each ability becomes
            // greenExplosion: the bomb circle, the emerger twice, or the Emerge effect.
            gc.bosses = new[]
            {
                Boss("BossBomber", 2, ZombieController.zombieType.walk, 5, bomb, 4),
                Boss("BossSummoner", 3, ZombieController.zombieType.run, 10, emerger, 6),
                Boss("BossNecro", 4, ZombieController.zombieType.walk, 15, emerger, 5),
                Boss("BossTank", 5, ZombieController.zombieType.tank, 20, emerge, 3),
            };
            // Index 3 is BossTank.
            var tank = gc.bosses[3].GetComponent<ZombieController>();
            // Its charge ends within 0.5 of the point it runs at, so its agent halts closer than that.
            tank.GetComponent<NavMeshAgent>().stoppingDistance = 0.3f;
            tank.footballCube = Inactive(Obj("Charge", tank.gameObject, Vector3.zero, typeof(BoxCollider)));
            tank.footballCube.tag = "ZBall";
            var charge = tank.footballCube.GetComponent<BoxCollider>();
            charge.isTrigger = true;
            charge.center = new Vector3(0, 1, 0.8f);
            charge.size = new Vector3(1.6f, 2, 1.6f);
            tank.footballTarget = Obj("ChargeMark", templates, Vector3.zero, typeof(MeshRenderer));
            // Seven armour plates stacked 0.1 apart, from height 1 to 1.6. Each is kinematic with
            // its collider and GarbageDestroyer off, and all are kept in footbalParts.
            for (int i = 0; i < 7; i++)
            {
                var part = Obj("Armor" + i, tank.gameObject, new Vector3(0, 1 + i * 0.1f, 0), typeof(MeshRenderer), typeof(Rigidbody), typeof(BoxCollider), typeof(GarbageDestroyer));
                part.GetComponent<Rigidbody>().isKinematic = true;
                part.GetComponent<BoxCollider>().enabled = false;
                part.GetComponent<GarbageDestroyer>().enabled = false;
                part.GetComponent<GarbageDestroyer>().footbalPart = true;
                tank.footbalParts.Add(part);
            }
        }

        GameObject Boss(string name, int id, ZombieController.zombieType type, int minLevel, GameObject ability, float abilityDelay)
        {
            var boss = Zombie(name, id, type, minLevel, 1, ability);
            // Boss templates are placed at (0, 0, 6) and all get bornChance 1.
            boss.transform.position = new Vector3(0, 0, 6);
            var zc = boss.GetComponent<ZombieController>();
            zc.boss = true;
            zc.bossHpMultiplier = 3;
            zc.abilityDelay = abilityDelay;
            // Every boss moves at 2; the speeds loop in MakeZombies covers only zombieKinds.
            zc.moveSpeed = 2;
            return boss;
        }
    }
}
