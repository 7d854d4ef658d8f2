/*
 * Builds the arena the LevelGenerator draws from, linking generator and GameController to each
 * other. Fixed slot transforms for corners, walls and centre sit under the Level object. The
 * pieces that fill them, the nests, the mission zones and both tutorial layouts are made under the
 * inactive templates root. Nests copy zombieKinds, so MakeZombies must run before MakeLevel.
 * Ground, weather effects and light are handed over as root scene objects.
 */
using UnityEngine;
using static Host.Build;

namespace Host
{
    /// <summary>The arena: a 20 by 20 floor, its slots, the pieces that fill them, and the weather.</summary>
    sealed partial class GameScene
    {
        void MakeLevel()
        {
            var level = Obj("Level", null, Vector3.zero, typeof(LevelGenerator));
            var lg = level.GetComponent<LevelGenerator>();
            lg.gController = gc;
            gc.levelController = lg;
            lg.typeContainer = new[] { LevelGenerator.Type.KillAll, LevelGenerator.Type.TakePos, LevelGenerator.Type.DestroyTarget, LevelGenerator.Type.RepairVeh };

            Transform Slot(string name, float x, float z, float turn)
            {
                // Slots hang under Level at height 0; turn is a yaw in degrees.
                var slot = Obj(name, level, new Vector3(x, 0, z)).transform;
                slot.localRotation = Quaternion.Euler(0, turn, 0);
                return slot;
            }
            // Corners sit at (±9, ±9) and each yaw points forward at the centre. For example, yaw
            // 45 at (-9, -9) faces +x and +z.
            lg.anglePos = new[] { Slot("Angle0", -9, -9, 45), Slot("Angle1", 9, -9, 315), Slot("Angle2", 9, 9, 225), Slot("Angle3", -9, 9, 135) };
            // Two walls per side at ±4 along edges 10 from the centre, each turned to face inward;
            // Wall2 at (10, -4) with yaw 270 faces -x.
            lg.wallPos = new[]
            {
                Slot("Wall0", -4, -10, 0), Slot("Wall1", 4, -10, 0), Slot("Wall2", 10, -4, 270), Slot("Wall3", 10, 4, 270),
                Slot("Wall4", 4, 10, 180), Slot("Wall5", -4, 10, 180), Slot("Wall6", -10, 4, 90), Slot("Wall7", -10, -4, 90),
            };
            // Centre slots at (±4, ±4) with no turn.
            lg.centerPos = new[] { Slot("Center0", -4, -4, 0), Slot("Center1", 4, -4, 0), Slot("Center2", 4, 4, 0), Slot("Center3", -4, 4, 0) };

            // Each slot kind has a plain piece and one with a hole nest, and walls also get a box
            // nest. Every Nest call makes a new nest, so pieces share no nest object.
            lg.anglePrefab = new[] { Piece("Corner"), Piece("CornerHole", Nest(false)) };
            lg.wallPrefab = new[] { Piece("Wall"), Piece("WallBox", Nest(true)), Piece("WallHole", Nest(false)) };
            lg.centerPrefab = new[] { Piece("Center"), Piece("CenterHole", Nest(false)) };
            // The spawn piece carries a PlayerStart marker 2 units ahead of its origin.
            var spawn = Piece("Spawn");
            Obj("PlayerStart", spawn, new Vector3(0, 0, 2));
            lg.spawns = new[] { spawn };
            lg.missionTarget = new[] { TargetZone(Piece("Target")) };
            lg.missionVeh = new[] { Car() };
            lg.missionPosition = new[] { Generator(Piece("Generator")) };

            // Day 1: the start and one nest of three walkers. Day 2: the start, a generator zone
            // and a nest.
            var first = Piece("Tutorial1");
            Obj("PlayerStart", first, new Vector3(0, 0, -6));
            Walkers(Nest(false), first, new Vector3(0, 0, 6), 3f);
            var second = Piece("Tutorial2");
            Obj("PlayerStart", second, new Vector3(0, 0, -7));
            // Here the generator zone is a plain child of the tutorial piece, not a Piece, so Zone
            // adds its MeshRenderer.
            Generator(Obj("Generator", second, new Vector3(0, 0, -2)));
            Walkers(Nest(false), second, new Vector3(0, 0, 8), 4f);
            lg.tutorials = new[] { first, second };

            var ground = Obj("Ground", null, Vector3.zero, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            ground.sharedMaterial = Material("Grass");
            lg.grounds = new[] { ground };
            lg.snowMaterial = Material("Snow");
            // The weather effects start inactive.
            lg.snowFx = Inactive(Obj("SnowFx", null, Vector3.zero, typeof(ParticleSystem)));
            lg.rainFx = Inactive(Obj("RainFx", null, Vector3.zero, typeof(ParticleSystem)));
            lg.directionalLight = Obj("Sun", null, new Vector3(0, 10, 0), typeof(Light)).GetComponent<Light>();
        }

        /// <summary>
        /// Every piece is a template under templates with a MeshRenderer. Content, if given, is
        /// moved under it keeping its local offset, such as a nest's (0, 0, 1).
        /// </summary>
        GameObject Piece(string name, GameObject content = null)
        {
            var piece = Obj(name, templates, Vector3.zero, typeof(MeshRenderer));
            if (content != null) content.transform.SetParent(piece.transform, false);
            return piece;
        }

        /// <summary>A nest of every zombie kind; a box nest has a door that drops when it opens.</summary>
        GameObject Nest(bool box)
        {
            var g = Obj(box ? "BoxNest" : "HoleNest", templates, new Vector3(0, 0, 1), typeof(NestController));
            var nest = g.GetComponent<NestController>();
            // zombieKinds must already be filled by MakeZombies when this runs.
            nest.zombies.AddRange(zombieKinds);
            nest.spawn = Obj("SpawnPoint", g, new Vector3(0, 0, 1)).transform;
            nest.box = box;
            // Default values for every nest; Walkers later replaces bornDelay and the kind list
            // for the tutorial nests.
            nest.spawnRadius = 5;
            nest.spawnDelay = 2;
            nest.bornDelay = 6;
            nest.countOfZombies = 3;
            if (box)
            {
                // Only box nests get a door position and a door template.
                nest.doorPos = Obj("DoorPos", g, new Vector3(0, 1, 0.6f)).transform;
                nest.doorPrefab = Obj("Door", templates, Vector3.zero, typeof(MeshRenderer));
            }
            return g;
        }

        void Walkers(GameObject nest, GameObject piece, Vector3 at, float bornDelay)
        {
            // Moves a nest out of templates into the tutorial piece; with SetParent(false), the
            // position and turn set next are relative to that piece.
            nest.transform.SetParent(piece.transform, false);
            nest.transform.localPosition = at;
            // The 180-degree turn makes the nest face -z, where both tutorials put the player
            // start, for example nest at z 6 and start at z -6.
            nest.transform.localRotation = Quaternion.Euler(0, 180, 0);
            var n = nest.GetComponent<NestController>();
            // Replaces the full list Nest put in with only the walker kind, zombieKinds[0].
            n.zombies.Clear();
            n.zombies.Add(zombieKinds[0]);
            n.bornDelay = bornDelay;
        }

        /// <summary>A mission zone: tag Mission, a flat trigger on the ground, a Renderer, an InteractableObject.</summary>
        static InteractableObject Zone(GameObject g)
        {
            g.tag = "Mission";
            var box = g.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0, 0.1f, 0);
            // A 3 by 3 trigger, 0.2 tall, centred at 0.1 so its base lies at ground level.
            box.size = new Vector3(3, 0.2f, 3);
            // Pieces already have a renderer; plain objects such as the tutorial generator and the
            // repair zones get one here.
            if (!g.GetComponent<Renderer>()) g.AddComponent<MeshRenderer>();
            return g.AddComponent<InteractableObject>();
        }

        GameObject TargetZone(GameObject g)
        {
            var zone = Zone(g);
            // The mushroom model is a separate template, not a child of the zone; pos is an empty
            // child at the zone's origin.
            zone.model = Obj("Mushroom", templates, Vector3.zero, typeof(MeshRenderer));
            zone.pos = Obj("ModelPos", g, Vector3.zero).transform;
            return g;
        }

        /// <summary>The generator: its model has an Animator with a Start trigger and a particle child.</summary>
        GameObject Generator(GameObject g)
        {
            var zone = Zone(g);
            var model = Obj("GeneratorModel", templates, Vector3.zero, typeof(Animator));
            var anim = model.GetComponent<Animator>();
            anim.triggers.Add("Start");
            anim.clips.Add(Clip("Start", 1, false));
            Obj("Glow", model, new Vector3(0, 1, 0), typeof(ParticleSystem));
            zone.model = model;
            zone.pos = Obj("ModelPos", g, Vector3.zero).transform;
            return g;
        }

        /// <summary>The car: stages 0 to 3 of its model (3 shown), and three repair zones around it.</summary>
        GameObject Car()
        {
            var car = Piece("Car");
            var model = Obj("CarModel", car, Vector3.zero);
            for (int i = 0; i < 4; i++)
            {
                var stage = Obj("Stage" + i, model, Vector3.zero, typeof(MeshRenderer));
                stage.SetActive(i == 3);
            }
            // The repair zones sit at x -3, x +3 and z -3 around the car. Each one shares the
            // single CarModel and has its own hidden Sparks effect.
            var around = new[] { new Vector3(-3, 0, 0), new Vector3(3, 0, 0), new Vector3(0, 0, -3) };
            for (int i = 0; i < 3; i++)
            {
                var zone = Zone(Obj("RepairZone" + i, car, around[i]));
                zone.closeGo = true;
                zone.model = model;
                zone.effect = Inactive(Obj("Sparks", zone.gameObject, Vector3.zero, typeof(ParticleSystem)));
            }
            return car;
        }
    }
}
