/*
 * Tests, built on the Play base class's helpers, cover interstitial ads on restarts, purchase
 * restore, the book's settings, locked card text, restarting after death and the music after
 * ambient light changes. Each test drives the game with scripted Run commands and checks the log
 * text, the Look output, PlayerPrefs or the UI state. Interstitials counts entries in the whole
 * log, so RestartsShowing compares the count before and after its rounds to ignore earlier output.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ads, the store, settings, the book's locks, restarts and the music between them.</summary>
    public class ServiceTests : Play
    {
        /// <summary>
        /// This counts every match in the whole log, so only differences between two counts are
        /// meaningful.
        /// </summary>
        int Interstitials() => Regex.Matches(log.ToString(), "interstitial shown").Count;

        /// <summary>
        /// Thirty rounds of saving, loading, the optional action and restarting. The result is the
        /// number of new interstitials, for example 9 after minus 2 before gives 7.
        /// </summary>
        int RestartsShowing(int level, Action first = null)
        {
            int before = Interstitials();
            for (int i = 0; i < 30; i++)
            {
                // The layout is saved again each round so every load starts on the same day.
                SaveLayout(level, LevelGenerator.Type.KillAll);
                Load();
                first?.Invoke();
                Gc.Restart();
            }
            return Interstitials() - before;
        }

        [Fact]
        public void RestartsRollInterstitialsFromDayFourUnlessAVideoWasWatchedOrAdsWereBought()
        {
            Assert.Equal(0, RestartsShowing(3));
            // A range rather than an exact count allows for random rolls across the 30 restarts.
            Assert.InRange(RestartsShowing(4), 3, 15);
            // The action runs in every round, before each restart.
            Assert.Equal(0, RestartsShowing(4, () => { Gc.Antivirus(); Run("wait 0.1"); }));
            Store.approvePurchases = true;
            // A new launch with purchases approved comes before the buy, so no interstitials
            // should follow it.
            NewLaunch();
            Load();
            Gc.purchaser.BuyNonConsumable();
            Assert.Equal(0, RestartsShowing(4));
        }

        [Fact]
        public void RestoreReplaysAPurchaseOnIosAndIsNotSupportedElsewhere()
        {
            Load();
            Gc.purchaser.RestorePurchases();
            Assert.Contains("Not supported on this platform", log.ToString());
            Store.approvePurchases = true;
            Gc.purchaser.BuyNonConsumable();
            NewLaunch();
            Assert.False(Gc.purchaser.GetReceipt("btdnoads"));
            Application.platform = RuntimePlatform.IPhonePlayer;
            Begin();
            Run("tap Menu", "wait 0.5");
            Assert.False(Gc.noAdsButton.activeSelf);
            // Passes are counted before the tap so the test can require exactly one more after
            // Restore.
            int passes = Regex.Matches(log.ToString(), "ProcessPurchase: PASS").Count;
            Run("tap Restore");
            Assert.Equal(passes + 1, Regex.Matches(log.ToString(), "ProcessPurchase: PASS").Count);
        }

        [Fact]
        public void ClosingTheBookSavesNoSettings()
        {
            Begin();
            Run("tap Book", "wait 1");
            Gc.reloadSlider.value = 2;
            Gc.volumeSlider.value = 0.3f;
            Run("tap Close", "wait 1.1");
            // A default of -1 tells a missing key apart from any stored value.
            Assert.Equal(-1, PlayerPrefs.GetFloat("Reload", -1));
            Assert.Equal(-1, PlayerPrefs.GetFloat("Volume", -1));
            Assert.Equal(0, Player.reloadDelay);
        }

        [Fact]
        public void CardsOfKindsNotMetSayLockedInfectedAlsoWhenTappedWhileTheyPopIn()
        {
            Begin();
            Run("tap Book", "wait 0.6", "tap Card1", "wait 1", "tap Card1", "wait 1");
            Assert.Equal("locked infected", Gc.cardDescription.text);
            Run("tap Card1", "wait 1", "tap Bosses", "wait 0.5", "tap Card10", "wait 1");
            Assert.Equal("locked infected", Gc.cardDescription.text);
        }

        [Fact]
        public void RestartAfterDeathReplaysTheDayWithOneZombieSlotLess()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            Begin();
            Player.GetDamage();
            // The Restart tap is repeated until Run returns an empty string, with 15 as the limit
            // passed to Until.
            Until(() => Run("tap Restart") == "", 15);
            Run("wait 0.1");
            Assert.Contains("text dayText: day 3", Look());
            Assert.Equal(1, PlayerPrefs.GetInt("LD"));
            Assert.Equal(9, Gc.canZombies);
        }

        [Fact]
        public void AfterAnAmbientChangeTheBossTrackPlaysOnlyWhileABossIsOut()
        {
            SaveLayout(5, LevelGenerator.Type.KillAll);
            Begin();
            Gc.Antivirus();
            // The test waits for the first ambient colour before checking which track plays.
            Until(() => RenderSettings.ambientLight == Gc.ambientColors[0], 5);
            Run("wait 0.1");
            Assert.Contains("music play", Look());
            Gc.missionComplete = true;
            // Completing the mission moves the ambient light to the second colour, and the second
            // Antivirus call changes it back.
            Gc.UpdateMission();
            Until(() => RenderSettings.ambientLight == Gc.ambientColors[1], 5);
            Gc.Antivirus();
            Until(() => RenderSettings.ambientLight == Gc.ambientColors[0], 5);
            Run("wait 0.1");
            Assert.Contains("music boss", Look());
        }
    }
}
