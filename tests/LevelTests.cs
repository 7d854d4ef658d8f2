/*
 * Checks what loading a day builds from saved prefs and the day number: its mission type, zombie
 * budget and slots, the weather cycle, what each nest lets out and when, which boss comes, and how
 * the destroy and repair missions advance. Most tests set prefs, call Load or Begin and read
 * GameController and LevelGenerator fields or the text Look prints. SaveLayout pins a day's
 * mission type where a test needs a fixed one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The day's layout, budgets and weather, its nests, its missions and its boss.</summary>
    public class LevelTests : Play
    {
        [Fact]
        public void EachDayHasItsMissionTypeAndZombieBudgets()
        {
            // Loads one day and checks it; days above 2 get a saved layout of the given type, days
            // 1 and 2 use what the game picks, and both zombie counts start at the budget.
            void Day(int level, LevelGenerator.Type type, int left, int slots)
            {
                PlayerPrefs.SetInt("Level", level);
                if (level > 2) SaveLayout(level, type);
                Load();
                Assert.Equal(type, Level.gameType);
                Assert.Equal(left, Gc.leftBornZombies);
                Assert.Equal(left, Gc.countOfZombies);
                Assert.Equal(slots, Gc.canZombies);
            }
            // The same day 1 gives 8 free slots with LD at 2 but only 1 with LD at 12, so this
            // saved value alone changes canZombies.
            PlayerPrefs.SetInt("LD", 2);
            Day(1, LevelGenerator.Type.KillAll, 3, 8);
            PlayerPrefs.SetInt("LD", 12);
            Day(1, LevelGenerator.Type.KillAll, 3, 1);
            PlayerPrefs.SetInt("LD", 0);
            // Day 2 is a TakePos day with a budget of 999, and loading it stores 2 under gt_l_2.
            Day(2, LevelGenerator.Type.TakePos, 999, 10);
            Assert.Equal(2, PlayerPrefs.GetInt("gt_l_2"));
            // Budget and slots grow with the day: 10 and 10 on day 5, 45 on day 45, a budget of 80
            // from day 95 on, with 12 slots on day 95 and 20 on day 200.
            Day(5, LevelGenerator.Type.KillAll, 10, 10);
            Day(45, LevelGenerator.Type.KillAll, 45, 10);
            Day(95, LevelGenerator.Type.KillAll, 80, 12);
            Day(200, LevelGenerator.Type.KillAll, 80, 20);
            // DestroyTarget days also get the 999 budget, like TakePos.
            Day(7, LevelGenerator.Type.DestroyTarget, 999, 10);
            PlayerPrefs.SetInt("LD", 3);
            // Rolling a new layout for day 9 resets LD from 3 to 0.
            PlayerPrefs.DeleteKey("gt_l_9");
            PlayerPrefs.SetInt("Level", 9);
            Load();
            Assert.Equal(0, PlayerPrefs.GetInt("LD"));
        }

        [Fact]
        public void EveryNinthNewDayTheWeatherTurnsFromClearToRainToSnowAndBack()
        {
            // Day 3 has no saved type, so each load is a new day starting from the given Weater
            // and We values.
            void NewDay(int weater, int we)
            {
                PlayerPrefs.SetInt("Level", 3);
                PlayerPrefs.SetInt("gt_l_2", 2);
                PlayerPrefs.DeleteKey("gt_l_3");
                PlayerPrefs.SetInt("Weater", weater);
                PlayerPrefs.SetInt("We", we);
                Load();
            }
            // A Weater of 2 is lowered to 1, and the weather stays clear at full light.
            NewDay(2, 0);
            Assert.Equal(1, PlayerPrefs.GetInt("Weater"));
            Assert.Contains("light 1 rain off snow off", Look());
            // From 1 it restarts at 9 and the weather changes: We 0 brings rain with light 0.2.
            NewDay(1, 0);
            Assert.Equal(9, PlayerPrefs.GetInt("Weater"));
            Assert.Contains("light 0.2 rain on snow off", Look());
            // We 1 brings snow with the first ground's material named Snow; We 2 returns to clear
            // and stores We as 0, closing the cycle.
            NewDay(1, 1);
            Assert.Contains("light 1 rain off snow on", Look());
            Assert.Equal("Snow", Level.grounds[0].material.name);
            NewDay(1, 2);
            Assert.Equal(0, PlayerPrefs.GetInt("We"));
            Assert.Contains("light 1 rain off snow off", Look());
        }

        [Fact]
        public void ANestLeavesOutKindsAboveTheDayAndSpawnsWithinTheBudgetAndFreeSlots()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            PlayerPrefs.SetInt("wal_1", 2);
            Load();
            // On day 3 the nest's list holds only Walker, Runner and Crawler.
            var nest = Named("HoleNest")[0].GetComponent<NestController>();
            Assert.Equal(new[] { "Walker", "Runner", "Crawler" }, nest.zombies.Select(z => z.name));
            // With 2 left and no free slots the open nest keeps both in its own count; freeing 5
            // slots lets both out and empties the budget.
            Gc.leftBornZombies = 2;
            Gc.canZombies = 0;
            Run("wait 0.5", "tap Start", "wait 10");
            Assert.True(nest.open);
            Assert.Empty(Gc.zombies);
            Assert.Equal(2, nest.countOfZombies);
            Gc.canZombies = 5;
            Run("wait 8");
            Assert.Equal(2, Gc.zombies.Count);
            Assert.Equal(0, Gc.leftBornZombies);

            // A nest next to the spawn opens on its first frame, already without them.
            PlayerPrefs.SetInt("ang_0", 1);
            // Repeated loads give the nest several chances to let out a kind above day 3; none may
            // appear.
            for (int i = 0; i < 8; i++)
            {
                Load();
                Assert.All(Zombies, z => Assert.True(z.minLevel <= 3));
            }
            Assert.NotEmpty(Zombies);

            // A nest that holds only kinds above the day opens and lets out nothing.
            var late = Spawn("WallHole", Gc.player.transform.position + Vector3.forward).GetComponentInChildren<NestController>();
            // Removing every kind allowed on day 3 leaves only later kinds, so the zombie count
            // must not change.
            late.zombies.RemoveAll(z => z.GetComponent<ZombieController>().minLevel <= 3);
            int count = Gc.zombies.Count;
            Run("wait 0.1");
            Assert.True(late.open);
            Assert.Equal(count, Gc.zombies.Count);
        }

        [Fact]
        public void ABoxNestDropsItsDoorWhenItOpensAndRefills()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            PlayerPrefs.SetInt("wal_1", 1);
            Begin();
            var nest = Named("BoxNest")[0].GetComponent<NestController>();
            var door = Named("Door(Clone)")[0];
            // The closed position is kept to check that the door has fallen more than a unit away
            // once it gets a Rigidbody.
            var shut = door.transform.position;
            Until(() => nest.open, 10);
            Run("wait 0.5");
            Assert.NotNull(door.GetComponent<Rigidbody>());
            Assert.True(Vector3.Distance(shut, door.transform.position) > 1);
            // The nest keeps releasing until more than 3 zombies are out.
            Until(() => Gc.zombies.Count > 3, 30);

            // One that starts with the player already in reach opens at once and drops its door.
            Load();
            var near = Spawn("WallBox", Gc.player.transform.position + Vector3.forward).GetComponentInChildren<NestController>();
            Run("wait 0.1");
            Assert.True(near.open);
            Assert.Contains(Named("Door(Clone)"), d => d.GetComponent<Rigidbody>());
        }

        [Fact]
        public void PastTheLastBossDayAnyBossBelowTheDayCanComeAndOffFifthDaysNone()
        {
            // Forces a win on the given day and returns the name of the last zombie added, which
            // is the boss when one spawns.
            string Boss(int level)
            {
                SaveLayout(level, LevelGenerator.Type.KillAll);
                Load();
                Gc.missionComplete = true;
                Gc.UpdateMission();
                return Gc.zombies.Last().name;
            }
            // Eight forced wins on day 25 must bring more than one kind of boss.
            var seen = new HashSet<string>(Enumerable.Range(0, 8).Select(i => Boss(25)));
            Assert.True(seen.Count > 1);
            // Day 6 is not a fifth day, so the win brings no boss and shows Great! at once.
            SaveLayout(6, LevelGenerator.Type.KillAll);
            Load();
            Gc.missionComplete = true;
            Gc.UpdateMission();
            Assert.False(Gc.bossSpawn);
            Assert.Equal("Great!", Gc.informationTableText.text);
        }

        [Fact]
        public void StandingInTheZonesDestroysTheTargetAndFixesTheCarStageByStage()
        {
            SaveLayout(3, LevelGenerator.Type.DestroyTarget);
            Begin();
            Assert.Equal("targets left: 1", Gc.missionText.text);
            var target = Named("Target(Clone)")[0];
            // WalkTo holds the stick until the player is within 0.2 units; standing there destroys
            // the target within 15 seconds and leaves a MushroomExplosion clone.
            WalkTo(target.transform.position);
            Until(() => Gc.missionComplete, 15);
            Assert.False(target);
            Assert.NotEmpty(Named("MushroomExplosion(Clone)"));

            SaveLayout(3, LevelGenerator.Type.RepairVeh);
            Begin();
            Assert.Equal("fix the car", Gc.missionText.text);
            var stages = Named("CarModel")[0].transform;
            // Each zone lowers targets to 2, 1, then 0 and swaps car stages: after zone i, child
            // 2-i is shown and child 3-i hidden, so zone 0 swaps child 3 for child 2.
            for (int i = 0; i < 3; i++)
            {
                var zone = Named("RepairZone" + i)[0].GetComponent<InteractableObject>();
                WalkTo(zone.transform.position);
                Until(() => zone.missionProgress >= 1, 15);
                Assert.Equal(2 - i, Gc.targets);
                Assert.True(stages.GetChild(2 - i).gameObject.activeSelf);
                Assert.False(stages.GetChild(3 - i).gameObject.activeSelf);
            }
            Assert.True(Gc.missionComplete);
            Run("wait 0.1");
            Assert.Equal("Great!", Gc.informationTableText.text);
        }
    }
}
