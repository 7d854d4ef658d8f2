/*
 * Checks the loot a crate offers: the weapon rolled for the day, its rarity, its upgrade rows, the
 * free or video upgrade, and the weapon saved for the next day. Gc.ExplosionCrate rolls loot
 * directly on a loaded day. Rolled reads the active rows' texts, Value the number after the aqua
 * colour tag and Rarity the index of an icon's colour in RareColors. The last test covers the
 * rating prompt on fifth days and what it saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The loot roll, the upgrades offered after it, and the weapon the next day keeps.</summary>
    public class LootTests : Play
    {
        static string[] Rolled() => Gc.lootUpgrades.Where(u => u.activeSelf)
            .Select(u => u.transform.GetChild(1).GetComponent<Text>().text).ToArray();

        /// <summary>
        /// Parses with the invariant culture, so a row containing aqua&gt;12.5&lt;/color&gt; gives
        /// 12.5 whatever the machine's locale.
        /// </summary>
        static float Value(string row) => float.Parse(Regex.Match(row, @"aqua>([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Gives -1 when the colour is not one of RareColors.
        /// </summary>
        static int Rarity(Image icon) => Array.IndexOf(Gc.RareColors, icon.color);

        /// <summary>Opens a crate's loot the given number of times on the loaded day.</summary>
        static List<string> Rolls(int times)
        {
            var rows = new List<string>();
            for (int i = 0; i < times; i++)
            {
                // Each call rolls a new crate whose rows replace the last ones, so the rows are
                // copied after every roll.
                Gc.ExplosionCrate();
                rows.AddRange(Rolled());
            }
            return rows;
        }

        [Fact]
        public void AWeaponIsNewOnItsMinLevelAndRollsOnlyWholeCountsAndNoUpgradeItConflictsWith()
        {
            PlayerPrefs.SetInt("Level", 3);
            Load();
            // Every one of forty rolls on day 3 gives the Shotgun marked new and never
            // DoubleDamage.
            var shotgun = Rolls(40);
            Assert.Equal("Shotgun", Gc.lootWeaponIcon.sprite.name);
            Assert.True(Gc.newWeaponIcon.activeSelf);
            Assert.DoesNotContain(shotgun, r => r.StartsWith("DoubleDamage"));
            var counts = shotgun.Where(r => r.StartsWith("MaxAmo") || r.StartsWith("MaxShells")).ToList();
            Assert.NotEmpty(counts);
            // A count such as aqua>3 bullets</color> matches, while 0, 2.5 or a leading zero would
            // not.
            Assert.All(counts, r => Assert.Matches(@"aqua>[1-9]\d*( bullets)?</color>", r));
            // On day 2 the weapon is the Pistol, not new, and it never rolls MaxShells.
            PlayerPrefs.SetInt("Level", 2);
            Load();
            var pistol = Rolls(30);
            Assert.Equal("Pistol", Gc.lootWeaponIcon.sprite.name);
            Assert.False(Gc.newWeaponIcon.activeSelf);
            Assert.DoesNotContain(pistol, r => r.StartsWith("MaxShells"));
        }

        [Fact]
        public void RarityFollowsWhereTheBudgetFallsInItsRange()
        {
            PlayerPrefs.SetInt("Level", 2);
            Load();
            var seen = new SortedSet<int>();
            // Forty rolls on day 2 must show each rarity from 0 to 3; a colour outside RareColors
            // would add -1 and fail the check.
            for (int i = 0; i < 40; i++)
            {
                Gc.ExplosionCrate();
                seen.Add(Rarity(Gc.lootRareIcon));
            }
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
        }

        [Fact]
        public void ADayOver100RollsAsDay100AndKeepsItsNumber()
        {
            PlayerPrefs.SetInt("Level", 120);
            Load();
            Gc.ExplosionCrate();
            Assert.Equal(120, Level.level);
        }

        [Fact]
        public void ASavedWeaponStartsTheDayWithItsUpgrades()
        {
            // Upgrade values become animator speeds by a hundredth: 150 gives AttackSpeed 1.5 and
            // 50 gives ReloadSpeed 0.5. The machinegun starts with 24 rounds, shown by 24 of the
            // first 38 bullet icons.
            SaveWeapon(2, (Upgrade.Type.AttackSpeed, 150), (Upgrade.Type.ReloadSpeed, 50), (Upgrade.Type.MaxAmo, 4));
            PlayerPrefs.SetInt("w_r", 3);
            Load();
            var anim = Gc.player.GetComponent<Animator>();
            Assert.Equal("Machinegun", Player.weapon.name);
            Assert.NotEmpty(Named("MachinegunModel"));
            Assert.Equal(2, anim.GetInteger("WeaponType"));
            Assert.Equal(1.5f, anim.GetFloat("AttackSpeed"));
            Assert.Equal(0.5f, anim.GetFloat("ReloadSpeed"));
            Assert.Equal(24, Player.currAmo);
            Assert.Equal(24, Enumerable.Range(0, 38).Count(i => Gc.bulletsContainter.GetChild(i).gameObject.activeSelf));
            Assert.Equal("ReloadSpeed", Gc.upgradeIcons[1].sprite.name);
            Assert.Equal(3, Rarity(Gc.rareIcon));
        }

        [Fact]
        public void DayTwoOffersAFreeUpgradeAndLaterDaysOneForAVideo()
        {
            PlayerPrefs.SetInt("Level", 2);
            Load();
            Gc.ExplosionCrate();
            var before = Rolled().Select(Value).ToArray();
            int rarity = Rarity(Gc.lootRareIcon);
            Assert.DoesNotContain("button Grab", Look());
            // On day 2 FreeUpgrade adds 8 to each rolled value, raises rarity by one up to 4, and
            // only then offers Grab.
            Run("tap FreeUpgrade", "wait 0.5");
            Assert.Contains("button Grab", Look());
            Assert.Equal(before.Select(v => v + 8), Rolled().Select(Value));
            Assert.Equal(Math.Min(rarity + 1, 4), Rarity(Gc.lootRareIcon));

            PlayerPrefs.SetInt("Level", 3);
            Load();
            Gc.ExplosionCrate();
            before = Rolled().Select(Value).ToArray();
            Run("tap AdUpgrade", "wait 0.5");
            Assert.Equal("closed 2", Gc.debugText.text);
            // The rise is 8 for every row, or 1 for every row when the first row is MaxShells.
            Assert.Equal(before.Select(v => v + (Rolled()[0].StartsWith("MaxShells") ? 1 : 8)), Rolled().Select(Value));
        }

        [Fact]
        public void EveryFifthDayAsksForARatingUntilAnswered()
        {
            SaveLayout(5, LevelGenerator.Type.KillAll);
            Load();
            Gc.ExplosionCrate();
            // Dropping the loot on day 5 opens the rating prompt with Grab unavailable; day 6 is
            // already saved and no weapon id is, and RateNo then starts day 6.
            Run("tap Drop");
            Assert.Contains("button RateLater", Look());
            Assert.Equal("cannot tap Grab\n", Run("tap Grab"));
            Assert.Equal(6, PlayerPrefs.GetInt("Level"));
            Assert.Equal(-1, PlayerPrefs.GetInt("w_id", -1));
            Run("tap RateNo", "wait 0.1");
            Assert.Contains("text dayText: day 6", Look());
            // Day 10 is also a fifth day, yet Grab goes straight to day 11 and saves the weapon,
            // since the prompt was answered earlier in the test.
            SaveLayout(10, LevelGenerator.Type.KillAll);
            Load();
            Gc.ExplosionCrate();
            Run("tap Grab", "wait 0.1");
            Assert.Contains("text dayText: day 11", Look());
            Assert.NotEqual(-1, PlayerPrefs.GetInt("w_id", -1));
        }
    }
}
