/*
 * Plays each job of the game end to end on a fresh install by setting saved prefs, loading a scene
 * and driving it with the host's taps, joystick moves and waits. Most tests go through Begin,
 * which taps Start and closes the tutorial, then wait with Until for a state such as the player's
 * death, a finished mission or a win. Results are read from game fields and from the text Look
 * prints for the screen. The base class fails any test whose log shows an exception.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>One test for each job of shared/JOBS.md, played on the host's scenes.</summary>
    public class JobTests : Play
    {
        [Fact]
        public void Job01_LoadingScreenThenTheGame()
        {
            Load("Loader");
            Run("wait 0.1");
            Assert.Matches(@"text loadText: loading \d+", Look());
            Run("wait 1");
            Assert.Contains("text dayText: day 1", Look());
        }

        /// <summary>
        /// Joins each transform's name and position under the first active Level object, so two
        /// loads of a day compare as strings; any moved, added or renamed piece changes the result.
        /// </summary>
        static string Layout() => string.Join(";", Named("Level")[0].GetComponentsInChildren<Transform>()
            .Select(t => t.name + t.position));

        [Fact]
        public void Job02_DayThreeIsRolledSavedAndRebuiltOnReplay()
        {
            // Day 3 has no saved entry of its own here, so its layout is rolled on this load; the
            // asserts then read it back as KillAll with 0 saved under gt_l_3.
            PlayerPrefs.SetInt("Level", 3);
            PlayerPrefs.SetInt("gt_l_2", 2);
            Load();
            var layout = Layout();
            Assert.Equal(LevelGenerator.Type.KillAll, Level.gameType);
            Assert.Equal(0, PlayerPrefs.GetInt("gt_l_3", -1));
            Assert.Equal(10, Gc.leftBornZombies);
            Assert.Equal(6, PlayerPrefs.GetInt("Weater"));
            Assert.True(Vector3.Distance(Named("PlayerStart")[0].transform.position, Gc.player.transform.position) < 0.01f);
            // Reloading the same day must rebuild the identical layout and keep the weather value
            // at 6 instead of rolling new ones.
            Load();
            Assert.Equal(layout, Layout());
            Assert.Equal(6, PlayerPrefs.GetInt("Weater"));
        }

        [Fact]
        public void Job03_DayIntroThenFogLiftsAndTheTutorialHoldsTimeUntilClosed()
        {
            Load();
            Run("wait 0.5");
            var intro = Look();
            Assert.Contains("time 0 screen Start", intro);
            Assert.Contains("text missionText: infected left: 3", intro);
            Assert.Contains("button Start", intro);
            // The trailing space keeps 1.5 from also matching a longer number such as 1.55.
            Assert.Contains("world fog 1.5 ", intro);
            // Four seconds after Start the fog distance is 15 and the tutorial screen holds time
            // at 0 until it is tapped.
            Run("tap Start", "wait 4");
            var tutorial = Look();
            Assert.Contains("time 0 screen OpenInterface JoyTutor", tutorial);
            Assert.Contains("world fog 15 ", tutorial);
            Assert.Contains("button Tutorial", tutorial);
            Run("tap Tutorial", "wait 1.1");
            Assert.Contains("time 1 ", Look());
        }

        [Fact]
        public void Job04_JoystickMovesAndTurnsThePlayerAndTheCameraFollows()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            Begin();
            var player = Gc.player.transform;
            var from = player.position;
            var camera = Gc.cameraController.transform.position;
            // Full right stick for one second, then release: the asserts allow 4.5 to 5.5 units,
            // so the player moves at about 5 units a second, faces +x, and the camera shifts by
            // about the same distance.
            Run("joy 1 0", "wait 1", "joy 0 0", "wait 0.5");
            Assert.InRange(player.position.x - from.x, 4.5f, 5.5f);
            Assert.True(player.forward.x > 0.99f);
            Assert.InRange(Gc.cameraController.transform.position.x - camera.x, 4.5f, 5.5f);
            Assert.NotEmpty(Named("StepCloud(Clone)"));
        }

        [Fact]
        public void Job05_ThePlayerAimsAtTheNearestZombieAndItsBulletsHit()
        {
            Begin();
            // Waits up to 15 seconds for any zombie to drop below 2 hp, which needs the player to
            // have picked a target and hit it.
            Until(() => Zombies.Any(z => z.currHp < 2), 15);
            Assert.NotNull(Player.target);
            Assert.True(Player.target.GetComponent<ZombieController>().targetIcon.gameObject.activeSelf);
            // With 8 bullet icons, each spent round dims one; currAmo 5, for example, gives 3
            // spent and must show exactly 3 icons with alpha below 1.
            int spent = 8 - Player.currAmo;
            var dim = Enumerable.Range(0, 8).Count(i => Gc.bulletsContainter.GetChild(i).GetComponent<CanvasGroup>().alpha < 1);
            Assert.Equal(spent, dim);
            Assert.NotEmpty(Named("bulletCase(Clone)"));
            // All zombies of the day must then be killed within 30 seconds.
            Until(() => Gc.countOfZombies == 0, 30);
        }

        [Fact]
        public void Job06_TheNestOpensOnItsTimerAndSpendsTheDaysBudget()
        {
            Begin();
            // Right after the tutorial closes no zombie is out yet; the nest then releases the
            // whole budget of 3, leaving leftBornZombies at 0, and six more seconds add none.
            Assert.Empty(Gc.zombies);
            Until(() => Gc.zombies.Count == 3, 10);
            Assert.Equal(0, Gc.leftBornZombies);
            Assert.All(Zombies, z => Assert.True(z.chaseForPlayer));
            Run("wait 6");
            Assert.Equal(3, Gc.zombies.Count);
        }

        [Fact]
        public void Job07_AZombieReachesThePlayerAndItsHitInfects()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            PlayerPrefs.SetInt("wal_1", 2);
            SaveWeapon(0, (Upgrade.Type.AttackSpeed, 1));
            // A seed on which the nest lets out a kind that the book has not met.
            UnityEngine.Random.InitState(2);
            Begin();
            // Waits up to 30 seconds for the player to die; then a live zombie must stand within 2
            // units, ZBook must equal the highest zombieId present and the book mark must be
            // shown.
            Until(() => Player.die, 30);
            var zombie = Zombies.First(z => z.currHp > 0);
            Assert.True(Vector3.Distance(zombie.transform.position, Gc.player.transform.position) < 2);
            Assert.Equal(Zombies.Max(z => z.zombieId), PlayerPrefs.GetInt("ZBook"));
            Assert.True(Gc.bookMark.activeSelf);
            Run("wait 0.1");
            Assert.Contains("text informationTableText: Infected!", Look());
        }

        [Fact]
        public void Job08_StandingInTheGeneratorZoneFillsItAndWinsTheDay()
        {
            PlayerPrefs.SetInt("Level", 2);
            Begin();
            // The stick is held at about (-0.38, 0.92), a unit vector, for 0.8 seconds to bring
            // the player into the generator zone.
            Run("joy -0.38 0.92", "wait 0.8", "joy 0 0");
            var zone = Named("Generator")[0].GetComponent<InteractableObject>();
            Run("wait 5");
            // After 5 seconds in the zone its progress must be partly filled, between 0.2 and 0.6.
            Assert.InRange(zone.missionProgress, 0.2f, 0.6f);
            Until(() => Gc.missionComplete, 15);
            Assert.Equal("Great!", Gc.informationTableText.text);
            // Winning the day leaves every zombie at under 1 hp.
            Assert.All(Zombies, z => Assert.True(z.currHp < 1));
        }

        [Fact]
        public void Job09_OnTheFifthDayTheBossComesAfterTheMissionAndKillingItWins()
        {
            SaveLayout(5, LevelGenerator.Type.TakePos);
            // Weapon 2 is saved with large upgrade values; the zone, the boss fight and the win
            // must then all fit within the Until limits below.
            SaveWeapon(2, (Upgrade.Type.DoubleDamage, 100), (Upgrade.Type.MissionSpeed, 600), (Upgrade.Type.AttackSpeed, 300));
            Begin();
            Run("joy -0.38 0.92", "wait 0.7", "joy 0 0");
            Until(() => Gc.bossSpawn, 10);
            // Spawning the boss slows time to 0.1, and the boss bar must reach full alpha within 5
            // seconds.
            Assert.Equal(0.1f, Time.timeScale);
            Assert.Contains("zombie BossBomber(Clone) walk", Look());
            Until(() => Gc.bossBar.alpha == 1, 5);
            // The boss must drop at least one bomb circle before the day ends, and the player must
            // survive it.
            Until(() => Named("BombCircle(Clone)").Length > 0, 10);
            Until(() => Gc.endGameplay, 20);
            Assert.False(Player.die);
            Assert.Equal("Great!", Gc.informationTableText.text);
        }

        [Fact]
        public void Job10_RageSpeedsTheGunAbsorbsAHitAndDrains()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            PlayerPrefs.SetInt("Rage", 18);
            SaveWeapon(0, (Upgrade.Type.AttackSpeed, 1));
            Load();
            Run("wait 0.5", "tap Start", "wait 1.1");
            Assert.Contains("button Rage", Look());
            // The saved AttackSpeed value 1 gives an animator speed of 0.01, as 150 gives 1.5 in
            // LootTests; Rage sets it to 2 and it drops back to 0.01 once rage drains.
            Run("tap Rage");
            Assert.True(Gc.rage);
            var anim = Gc.player.GetComponent<Animator>();
            Assert.Equal(2, anim.GetFloat("AttackSpeed"));
            // A tank deflects the bullets, so its bite lands; the zombies chase on after it.
            Spawn("Tank", Gc.player.transform.position + new Vector3(0, 0, 4));
            // The nova clone appears when the tank's bite is absorbed; the player must still be
            // alive and the zombie's NavMeshAgent still enabled.
            Until(() => Named("AntivirusNova(Clone)").Length > 0, 10);
            Assert.False(Player.die);
            Assert.True(Zombies[0].GetComponent<NavMeshAgent>().enabled);
            Until(() => !Gc.rage, 2);
            Assert.Equal(0.01f, anim.GetFloat("AttackSpeed"));
        }

        [Fact]
        public void Job11_AfterDeathReviveBringsThePlayerBackOnDayOne()
        {
            // The 0.01 attack speed leaves the zombies alive long enough to reach and kill the
            // player.
            SaveWeapon(0, (Upgrade.Type.AttackSpeed, 1));
            Begin();
            Until(() => Player.die, 30);
            // Run returns an empty string when a tap succeeds and a "cannot tap" line when it
            // fails, so Revive is retried every frame until the button can be tapped.
            Until(() => Run("tap Revive") == "", 10);
            Until(() => !Player.die, 5);
            Assert.Equal(1, Time.timeScale);
            Assert.Contains("screen OpenInterface", Look());
        }

        [Fact]
        public void Job12_WinningOpensACrateWhoseLootTheNextDayKeeps()
        {
            Begin();
            // Retries Crate1 for up to 40 seconds, enough for the day to be won and the crate
            // offered.
            Until(() => Run("tap Crate1") == "", 40);
            Until(() => Gc.loot.activeInHierarchy, 2);
            Assert.Contains("button Grab", Look());
            // The loot icon and upgrade texts are captured before Grab so they can be matched on
            // the player's weapon once day 2 starts.
            Run("tap Compare", "wait 0.5");
            Assert.Equal(1, Gc.currWeaponGroup.alpha);
            var loot = Gc.lootWeaponIcon.sprite.name;
            var upgrades = Gc.lootUpgrades.Where(u => u.activeSelf).Select(u => u.transform.GetChild(1).GetComponent<Text>().text).ToArray();
            Run("tap Grab", "wait 0.1");
            Assert.Contains("text dayText: day 2", Look());
            Assert.Equal(loot, Player.weapon.icon.name);
            Assert.Equal(upgrades.Length, Player.weapon.upgrades.Count);
        }

        [Fact]
        public void Job13_SettingsPauseAndAreSavedAndAppliedOnClose()
        {
            Begin();
            // The menu holds time at 0; the slider values show at once in the texts, but the world
            // volume still reads 0.1 until Close applies and saves both settings.
            Run("tap Menu", "wait 0.5", "slide volumeSlider 0.5", "slide reloadSlider 2", "wait 0.1");
            var menu = Look();
            Assert.Contains("time 0 ", menu);
            Assert.Contains("text volumeText: 50", menu);
            Assert.Contains("text reloadText: 2 sec", menu);
            Assert.Contains(" volume 0.1", menu);
            Run("tap Close", "wait 1.1");
            Assert.Contains(" volume 0.5", Look());
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("Volume"));
            Assert.Equal(2, PlayerPrefs.GetFloat("Reload"));
            // The saved reload value 2 is also applied as the player's reloadDelay.
            Assert.Equal(2, Player.reloadDelay);
        }

        [Fact]
        public void Job14_TheBookRevealsTheKindsMetAndOpensTheirCards()
        {
            // With ZBook 2, card 2 shows a white portrait and card 3 a black one that cannot be
            // tapped; with BBook 1, boss card 9 opens and card 10 stays black.
            PlayerPrefs.SetInt("ZBook", 2);
            PlayerPrefs.SetInt("BBook", 1);
            Begin();
            Run("tap Book", "wait 1");
            Color Portrait(int card) => Gc.zombieCards[card].transform.GetChild(0).GetChild(0).GetComponent<Image>().color;
            Assert.Equal(Color.white, Portrait(2));
            Assert.Equal(Color.black, Portrait(3));
            Run("tap Card2", "wait 1");
            Assert.Equal("infected kind 2", Gc.cardDescription.text);
            Assert.Equal("cannot tap Card3\n", Run("tap Card3"));
            // Card9 shows boss kind 0, so the boss cards follow the zombie cards in zombieCards.
            Run("tap Card2", "wait 1", "tap Bosses", "wait 0.5", "tap Card9", "wait 1");
            Assert.Equal("boss kind 0", Gc.cardDescription.text);
            Assert.Equal(Color.black, Portrait(10));
            Run("tap Close", "wait 1.1");
            Assert.False(Gc.book.activeSelf);
            Assert.Equal(1, Time.timeScale);
        }

        [Fact]
        public void Job15_NoAdsIsDeclinedByTheStoreUnlessATestApprovesIt()
        {
            Begin();
            // Play sets approvePurchases to false for every test, so this store declines, logs
            // PaymentDeclined and leaves the NoAds button shown.
            Run("tap Menu", "wait 0.5", "tap NoAds");
            Assert.Contains("PaymentDeclined", log.ToString());
            Assert.True(Gc.noAdsButton.activeSelf);
            // Once approved, the purchase hides the button and stores a receipt for btdnoads;
            // Restore then cannot be tapped.
            Store.approvePurchases = true;
            Run("tap NoAds");
            Assert.False(Gc.noAdsButton.activeSelf);
            Assert.True(Gc.purchaser.GetReceipt("btdnoads"));
            Assert.Equal("cannot tap Restore\n", Run("tap Restore"));
        }

        [Fact]
        public void Job16_FromDayThreeRevivingPlaysARewardedVideo()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            PlayerPrefs.SetInt("wal_1", 2);
            SaveWeapon(0, (Upgrade.Type.AttackSpeed, 1));
            Begin();
            // On day 3 the revive goes through a video: the debug text reads loaded 0 before
            // death, loaded 1 right after the Revive tap, then closed 1, before the player comes
            // back.
            Assert.Equal("loaded 0", Gc.debugText.text);
            Until(() => Player.die, 30);
            Until(() => Run("tap Revive") == "", 10);
            Assert.Equal("loaded 1", Gc.debugText.text);
            Run("wait 0.1");
            Assert.Equal("closed 1", Gc.debugText.text);
            Until(() => !Player.die, 5);
        }

        [Fact]
        public void Job17_StormLightningAndTheWinsFlashAndFog()
        {
            PlayerPrefs.SetInt("We", 1);
            PlayerPrefs.SetInt("Level", 2);
            Begin();
            Assert.Contains("rain on snow off", Look());
            // A lightning flash lifts the light's intensity above 1, and it must then return to
            // exactly 0.2 within 2 seconds.
            Until(() => Level.directionalLight.intensity > 1, 15);
            Until(() => Level.directionalLight.intensity == 0.2f, 2);
            // Walking into the zone wins the day; the win flashes the screen and then brings the
            // fog start back to 1.5.
            Run("joy -0.38 0.92", "wait 0.8", "joy 0 0");
            Until(() => Gc.flash.alpha > 0, 20);
            Until(() => RenderSettings.fogStartDistance == 1.5f, 8);
        }
    }
}
