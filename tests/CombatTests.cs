/*
 * Exercises combat through the shared Play harness. Each test saves a day layout and a weapon,
 * begins the day and spawns zombies, then drives them by calling the game's own shot, damage and
 * attack methods directly. Time moves on through Run("wait s") or Until(condition, seconds), and
 * the asserts read ammo, hit points, navigation agents and the game controller's fields. Several
 * tests call Calm again between phases, so each phase begins a new day with whatever PlayerPrefs
 * were set before it. Bullet stands for a bullet carrying one upgrade, so a test can put a single
 * effect on a zombie without aiming.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The gun's reloads and pellets, what bullets do to zombies, and the zombies' own attacks.</summary>
    public class CombatTests : Play
    {
        /// <summary>
        /// Spawn point for zombies that a test only hits through direct calls.
        /// </summary>
        static readonly Vector3 Far = new Vector3(40, 0, 40);

        /// <summary>A calm day 3 (no nests), started with the given saved weapon (the pistol by default).</summary>
        static void Calm(int weapon = 0, params (Upgrade.Type, float)[] upgrades)
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            SaveWeapon(weapon, upgrades);
            Begin();
        }

        /// <summary>One shot fired by the attack animation's event at a zombie far off.</summary>
        static void Shoot()
        {
            // The target is set only around the two calls and cleared after them, so a later frame
            // starts with no target.
            Player.target = Spawn("Walker", Far);
            Player.AttackDelay();
            Player.OnShot();
            Player.target = null;
        }

        static ZombieController Zombie(string kind, Vector3 at) => Spawn(kind, at).GetComponent<ZombieController>();

        /// <summary>
        /// Value defaults to 0. These tests use AttackSpeed as a plain hit: on the tank boss each
        /// such bullet takes exactly one hit point.
        /// </summary>
        static Upgrade Bullet(Upgrade.Type type, float value = 0) => new Upgrade { boostType = type, value = value };

        [Fact]
        public void TheMagazineReloadsWhenEmptyAfterTheAutoDelayAndAtOnceOnALuckyShot()
        {
            Calm();
            // Starting from one round, the shot empties the magazine, and 1.1 s later it reads 8
            // again.
            Player.currAmo = 1;
            Shoot();
            Assert.Equal(0, Player.currAmo);
            Run("wait 1.1");
            Assert.Equal(8, Player.currAmo);

            // Set before Calm so it is in place when the new day begins. This time the magazine
            // starts full: it is still at 7 after 0.8 s and back at 8 by 2.1 s.
            PlayerPrefs.SetFloat("Reload", 1);
            Calm();
            Shoot();
            Run("wait 0.8");
            Assert.Equal(7, Player.currAmo);
            Run("wait 1.3");
            Assert.Equal(8, Player.currAmo);

            // With InstReload at 100 the reload happens on this very shot, so the magazine never
            // drops below 8 and the ReloadMagic effect is spawned.
            Calm(0, (Upgrade.Type.InstReload, 100));
            Shoot();
            Assert.Equal(8, Player.currAmo);
            Assert.NotEmpty(Named("ReloadMagic(Clone)"));
        }

        [Fact]
        public void TheShotgunFiresItsPelletsAndLoadsShellByShell()
        {
            Calm(1, (Upgrade.Type.MaxShells, 2));
            Player.currAmo = 1;
            // A tank deflects the pellets and stays the target while the shells go in.
            Zombie("Tank", Gc.player.transform.position + new Vector3(0, 0, 8));
            Until(() => Player.currAmo == 0, 2);
            // The magazine held one shell, so all seven bullets come from the single shot that
            // emptied it.
            Assert.Equal(7, Named("Bullet(Clone)").Length);
            // Each change of ammo is logged once; a jump of two shells would leave a value out of
            // the list, and 0 through 5 proves they load one by one.
            var seen = new List<int> { Player.currAmo };
            Until(() =>
            {
                if (seen.Last() != Player.currAmo) seen.Add(Player.currAmo);
                return Player.currAmo == 5;
            }, 3);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, seen);
        }

        [Fact]
        public void ATankDeflectsBulletsExceptWhileItRestsAfterASwing()
        {
            Calm();
            var tank = Zombie("Tank", Far);
            // An unrested tank takes nothing from the hit and stays at 2.
            tank.GetDamage(Bullet(Upgrade.Type.AttackSpeed));
            Assert.Equal(2, tank.currHp);
            // Setting the Attack flag and running the swing's event puts the tank into its rest,
            // and the next hit lands (2 to 1). After 3.1 s the rest is over and hits are deflected
            // again.
            tank.GetComponent<Animator>().SetBool("Attack", true);
            tank.OnAttack();
            tank.GetDamage(Bullet(Upgrade.Type.AttackSpeed));
            Assert.Equal(1, tank.currHp);
            Run("wait 3.1");
            tank.GetDamage(Bullet(Upgrade.Type.AttackSpeed));
            Assert.Equal(1, tank.currHp);
        }

        [Fact]
        public void HeadshotsKillAndDropTheHeadDoubleDamageTakesTwoAndABossOnlyLosesOne()
        {
            Calm();
            var walker = Zombie("Walker", Far);
            // A headshot takes the walker straight to 0, detaches its head doll and shows it, and
            // turns its collider off.
            walker.GetDamage(Bullet(Upgrade.Type.Headshot));
            Assert.Equal(0, walker.currHp);
            Assert.True(walker.headDoll.activeInHierarchy);
            Assert.Null(walker.headDoll.transform.parent);
            Assert.False(walker.GetComponent<Collider>().enabled);
            var other = Zombie("Walker", Far);
            other.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Assert.Equal(0, other.currHp);
            // A boss loses only one point to a headshot and keeps its head.
            var boss = Zombie("BossBomber", Far);
            int hp = boss.currHp;
            boss.GetDamage(Bullet(Upgrade.Type.Headshot));
            Assert.Equal(hp - 1, boss.currHp);
            Assert.False(boss.headDoll.activeInHierarchy);
        }

        [Fact]
        public void KnockbackStunSlowingPiercingAndExplosionBullets()
        {
            Calm();
            var z = Zombie("Walker", Far);
            // Ten hit points keep the zombie alive through the first four effect bullets.
            z.currHp = 10;
            var from = z.transform.position;
            z.GetDamage(Bullet(Upgrade.Type.Knockback, 50));
            Run("wait 0.3");
            Assert.True(Vector3.Distance(from, z.transform.position) > 0.5f);
            z.GetDamage(Bullet(Upgrade.Type.Stun, 50));
            var agent = z.GetComponent<NavMeshAgent>();
            // The stun stops the agent, and it moves again within 0.6 s. The slowing bullet then
            // halves the agent's speed, and full speed is back within 3.1 s.
            Assert.True(agent.isStopped);
            Run("wait 0.6");
            Assert.False(agent.isStopped);
            z.GetDamage(Bullet(Upgrade.Type.SlowingBullet, 50));
            Assert.Equal(z.moveSpeed / 2, agent.speed);
            Run("wait 3.1");
            Assert.Equal(z.moveSpeed, agent.speed);
            z.GetDamage(Bullet(Upgrade.Type.PiercingBullets, 50));
            // The piercing bullet spawns a further bullet that leaves out the zombie it passed
            // through.
            Assert.Contains(Named("Bullet(Clone)"), b => b.GetComponent<Bullet>().dontUsefor == z);
            var near = Zombie("Walker", z.transform.position + new Vector3(2, 0, 0));
            // At one hit point the explosion bullet kills the zombie, and the blast also takes the
            // walker 2 units away to 0.
            z.currHp = 1;
            z.GetDamage(Bullet(Upgrade.Type.ExplosionBullet, 50));
            Run("wait 1.5");
            Assert.False(z.gameObject.activeSelf);
            Assert.Equal(0, near.currHp);
        }

        [Fact]
        public void TheTankBossChargesWhereThePlayerStoodAndAfterADodgeComesOnAgain()
        {
            // Each call sets up a new day with the tank boss 14 units ahead, and returns once the
            // charge cube shows, within 4 s.
            ZombieController Charging()
            {
                Calm();
                var boss = Zombie("BossTank", Gc.player.transform.position + new Vector3(0, 0, 14));
                Until(() => boss.footballCube.activeSelf, 4);
                return boss;
            }
            Charging();
            // A player who stands still is hit and dies within a second.
            Until(() => Player.die, 1);

            var tank = Charging();
            // Pushing the stick right for half a second dodges the charge. The cube goes off with
            // the player alive, and once the rage ends the boss closes in by more than a unit in
            // one second.
            Run("joy 1 0", "wait 0.5", "joy 0 0");
            Until(() => !tank.footballCube.activeSelf, 1);
            Assert.False(Player.die);
            Until(() => !tank.rage, 3);
            float away = Vector3.Distance(tank.transform.position, Gc.player.transform.position);
            Run("wait 1");
            Assert.True(Vector3.Distance(tank.transform.position, Gc.player.transform.position) < away - 1);
        }

        [Fact]
        public void TheTankBossLosesAnArmourPartEachTimeItsHpRunsOutAndDiesWithTheLast()
        {
            Calm();
            var boss = Zombie("BossTank", Far);
            int hp = boss.currHp;
            var bar = Gc.bossBar.transform.GetChild(0).GetComponent<Image>();
            // Seven rounds of full-hp hits. Each round strips one armour part, refills the boss's
            // hit points and leaves the bar full, so part 7 leaves 6 parts and part 1 leaves none.
            for (int part = 7; part > 0; part--)
            {
                for (int i = 0; i < hp; i++) boss.GetDamage(Bullet(Upgrade.Type.AttackSpeed));
                Assert.Equal(part - 1, boss.footbalParts.Count);
                Assert.Equal(hp, boss.currHp);
                Assert.Equal(1, bar.fillAmount);
            }
            Assert.False(Gc.endGameplay);
            // The eighth round, with no armour left, kills the boss and ends the day.
            for (int i = 0; i < hp; i++) boss.GetDamage(Bullet(Upgrade.Type.AttackSpeed));
            Assert.Equal(0, boss.currHp);
            Assert.True(Gc.endGameplay);
            Assert.Equal("Great!", Gc.informationTableText.text);
        }

        [Fact]
        public void AKilledZombieRisesAtMostOnceAndNotWhenItWasTheLastButOneOrTheDayIsWon()
        {
            Calm();
            Gc.countOfZombies = 20;
            var zombies = Enumerable.Range(0, 6).Select(i => Zombie("Walker", Far + new Vector3(i * 3, 0, 0))).ToArray();
            // Double damage kills each walker at once. With the count at 20, six kills bring it to
            // 14, and each walker that rises adds one back: two risen gives 16.
            foreach (var z in zombies) z.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Run("wait 3.5");
            var risen = zombies.Where(z => z.currHp == 1).ToArray();
            Assert.InRange(risen.Length, 1, 5);
            Assert.Equal(14 + risen.Length, Gc.countOfZombies);
            // A walker that has risen once stays down when killed again.
            foreach (var z in risen) z.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Run("wait 3.5");
            Assert.All(zombies, z => Assert.True(z.currHp < 1));
            // With two left, the kill that would leave one is named Dead at once, so it does not
            // rise.
            Gc.countOfZombies = 2;
            var last = Zombie("Walker", Far);
            last.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Assert.Equal("Dead", last.name);

            Calm();
            var day = Enumerable.Range(0, 6).Select(i => Zombie("Walker", Far + new Vector3(i * 3, 0, 0))).ToArray();
            // With the count equal to the six spawned, killing them all wins the day, and 4.5 s
            // later the count is still 0, so none rose.
            Gc.countOfZombies = day.Length;
            foreach (var z in day) z.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Assert.Equal("Great!", Gc.informationTableText.text);
            Run("wait 4.5");
            Assert.Equal(0, Gc.countOfZombies);
        }

        [Fact]
        public void AZombieThatRisesOnceTheBossHasComeDoesNotWinTheDay()
        {
            SaveLayout(5, LevelGenerator.Type.KillAll);
            SaveWeapon(0);
            Begin();
            Gc.countOfZombies = 3;
            var rising = Zombie("Walker", Far);
            rising.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            // With the count at 3 this walker is not marked Dead, so it may still rise.
            Assert.NotEqual("Dead", rising.name);
            Gc.countOfZombies = 1;
            // Killing the last counted zombie brings in the boss. The count then comes back to 1
            // within 10 s, and the test checks that this neither ends the day nor touches the
            // boss.
            Zombie("Walker", Far + new Vector3(3, 0, 0)).GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Assert.True(Gc.bossSpawn);
            var boss = Zombies.Single(z => z.boss);
            int hp = boss.currHp;
            Until(() => Gc.countOfZombies == 1, 10);
            Assert.False(Gc.endGameplay);
            Assert.Equal(hp, boss.currHp);
        }

        [Fact]
        public void TheSpitterSpitsAtThePlayerAndTheBomberBlowsUpNearIt()
        {
            Calm(0, (Upgrade.Type.AttackSpeed, 1));
            var at = Gc.player.transform.position;
            // The spitter, 4 units ahead, kills the player within 5 s, leaving its ball cloud and
            // death animation type 2.
            Zombie("Spitter", at + new Vector3(0, 0, 4));
            Until(() => Player.die, 5);
            Assert.NotEmpty(Named("ZBallCloud(Clone)"));
            Assert.Equal(2, Gc.player.GetComponent<Animator>().GetInteger("DeadType"));

            Calm(0, (Upgrade.Type.AttackSpeed, 1));
            at = Gc.player.transform.position;
            var bomber = Zombie("Bomber", at + new Vector3(0, 0, 2));
            // The killed bomber blows up within 3 s, deactivating itself and killing the player 2
            // units away.
            bomber.GetDamage(Bullet(Upgrade.Type.DoubleDamage));
            Until(() => Player.die, 3);
            Assert.False(bomber.gameObject.activeSelf);
        }

        [Fact]
        public void KillsFillTheRageBarOnlyUpToFull()
        {
            Load();
            // Twenty AddRage calls go past full, yet the fill stays at 1 and the rage button
            // shows.
            for (int i = 0; i < 20; i++) Gc.AddRage();
            Assert.Equal(1, Gc.rageBar.fillAmount);
            Assert.True(Gc.rageButton.activeSelf);
            Gc.Restart();
            Assert.Equal(16, PlayerPrefs.GetInt("Rage"));
        }
    }
}
