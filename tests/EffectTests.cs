/*
 * Checks that short-lived effects behave over time on a KillAll day 3. A spent casing fades and a
 * headshot head loses its Rigidbody and sinks. A tank's armour part is knocked off with its
 * collider off, then re-enabled. All three are then destroyed. A bomb circle grows to scale 6 and
 * kills the player in reach before removing itself, and one camera shake moves the rig off the
 * origin and back within 0.3 seconds.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Effects that move, fade or sink and then go, and the bomb circle.</summary>
    public class EffectTests : Play
    {
        [Fact]
        public void CasingsFadeHeadsSinkArmourHardensAndAllGo()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            Begin();
            var walker = Spawn("Walker", new Vector3(40, 0, 40)).GetComponent<ZombieController>();
            // The target is set by hand so that the shot below fires at this walker; the casing it
            // leaves is read as the first active bulletCase clone.
            Player.target = walker.gameObject;
            Player.AttackDelay();
            Player.OnShot();
            var casing = Named("bulletCase(Clone)")[0].GetComponent<CanvasGroup>();
            Run("wait 0.6");
            Assert.InRange(casing.alpha, 0.01f, 0.99f);
            walker.GetDamage(new Upgrade { boostType = Upgrade.Type.Headshot });
            var head = walker.headDoll;
            Run("wait 1.2");
            Assert.Null(head.GetComponent<Rigidbody>());
            float y = head.transform.position.y;
            Run("wait 0.3");
            Assert.True(head.transform.position.y < y);
            var tank = Spawn("BossTank", new Vector3(-40, 0, 40)).GetComponent<ZombieController>();
            var part = tank.footbalParts[0];
            // Plain damage is dealt every frame, for up to 2 seconds, until the part picked above
            // has left the tank's footbalParts list.
            Until(() =>
            {
                tank.GetDamage(new Upgrade());
                return !tank.footbalParts.Contains(part);
            }, 2);
            Assert.False(part.GetComponent<Collider>().enabled);
            Run("wait 1.1");
            Assert.True(part.GetComponent<Collider>().enabled);
            Run("wait 3");
            // A destroyed Unity object compares as false, so these check that casing, head and
            // part have all been destroyed by now.
            Assert.False(casing);
            Assert.False(head);
            Assert.False(part);
        }

        [Fact]
        public void TheBombCircleGrowsFillsAndBlowsUpThePlayerWithinReach()
        {
            SaveLayout(3, LevelGenerator.Type.KillAll);
            Begin();
            var circle = Spawn("BombCircle", Gc.player.transform.position + new Vector3(2, 0, 0));
            Run("wait 0.7");
            Assert.Equal(6, circle.transform.localScale.x);
            Assert.False(Player.die);
            Until(() => Player.die, 2.5f);
            Run("wait 0.1");
            Assert.False(circle);
        }

        [Fact]
        public void TheCameraShakesOnceAtATimeAndSettles()
        {
            Begin();
            var rig = Gc.cameraController.transform.parent;
            Gc.cameraController.OnShake();
            Run("wait 0.1");
            Assert.NotEqual(Vector3.zero, rig.position);
            Run("wait 0.2");
            Assert.Equal(Vector3.zero, rig.position);
        }
    }
}
