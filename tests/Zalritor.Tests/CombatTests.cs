/*
 * Exercises projectiles in the example map. Shots are spawned as a launcher fires them: aimed with
 * LookAt, fired for a given player, then frames are run and the targets' health, effects and
 * on-screen info texts are checked. The rocket tests use the client car's first weapon prefab. The
 * ray-shot tests build a bare Bullet prefab whose mgProjectile is wired by hand with team lights,
 * a splash effect and one impact prefab per tag. Targets are bots placed by team, a player on foot
 * made by hand, and tagged boxes standing for a building, a mine, a force field and a ball.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Zalritor.Tests
{
    // WeaponLauncher and mgProjectile in the example's map.
    public class CombatTests : MapTestBase
    {
        // A shot of the prefab from a player, as WeaponLauncher.shoot fires it.
        static mgProjectile Fire(GameObject prefab, Player from, Vector3 pos, Vector3 target, int speed = 0)
        {
            // LookAt turns the shot's forward axis toward the target. A speed of 0 keeps the
            // prefab's own speed, doDamage lets hits count, and fire(from) makes that player the
            // shooter for team and protection checks.
            GameObject obj = Object.Instantiate(prefab, pos, Quaternion.identity);
            obj.transform.LookAt(target);
            mgProjectile p = obj.GetComponent<mgProjectile>();
            if (speed > 0)
                p.speed = speed;
            p.doDamage = true;
            p.fire(from);
            return p;
        }

        /// <summary>
        /// Depends on Play() having put the client in a car.
        /// </summary>
        static GameObject Rocket() { return Game.s.client.drivingCar.gun.weapons[0].projectileObj; }

        [Fact]
        public void Shoot_TheClientsRocketsHitABot_DamageNumbers_AndTheKillCounts()
        {
            mgCar car = Play();
            mgCar bot = Bot("red", new Vector3(0, 0.8f, -285), 180);
            // Holding button 0 makes the client keep firing until the bot dies, and the button is
            // released only after the kill.
            Host.MouseButton(0, true);
            Until(() => bot.health < 100, 1, "the first hit");
            Assert.Matches(new Regex(@"infoTxt\(Clone\): -\d+"), Screen());
            Until(() => !bot.isActive, 3, "the kill");
            Host.MouseButton(0, false);
            Assert.Equal(1, Client.killsWon);
            // The client plays on blue, so its kill is counted under BlueKills.
            Assert.Equal("1", Text("BlueKills"));
            Until(() => bot.isActive, 5, "the bot's respawn");
            Assert.Equal(100, bot.health);
            // No rocket is left in the scene once the fight is over.
            Assert.Empty(Object.FindObjectsOfType<mgProjectile>());

            // a red shooter whose launcher has one muzzle for both teams
            WeaponLauncher launcher = bot.gun.weapons[0];
            // The launcher gets a single muzzle prefab, and a red shooter still finds one to
            // spawn; the rest of the test shows exactly one projectile and one muzzle clone.
            launcher.MuzzleColors = new[] { Host.CreatePrefab("Muzzle") };
            // Aims 50 units straight ahead of the bot.
            bot.gun.aimPos = bot.transform.position + bot.transform.forward * 50;
            launcher.shoot(bot.gun);
            Assert.NotNull(GameObject.Find("Muzzle(Clone)"));
            Assert.Single(Object.FindObjectsOfType<mgProjectile>());
            NoErrors();
        }

        [Fact]
        public void Rocket_BurstsAtItsClosestPassByAnEnemy_NotByATeammate()
        {
            Play();
            mgCar mate = Bot("blue", new Vector3(2.5f, 0.8f, -292));
            mgCar enemy = Bot("red", new Vector3(2.5f, 0.8f, -280));
            // The rocket starts at z -300 and flies along +z at speed 60. It passes the blue mate
            // at z -292 and reaches the red enemy at z -280; both are 2.5 units to the side.
            mgProjectile p = Fire(Rocket(), Client, new Vector3(0, 1.4f, -300), new Vector3(0, 1.4f, -200), 60);
            Host.RunFrames(12);
            Assert.True(p.alive && p.transform.position.z > -289, "passes the teammate");
            Until(() => !p.alive, 1, "the burst");
            // The burst lands within a unit or two of the enemy's z of -280, which is where the
            // rocket passes it most closely.
            Assert.InRange(p.transform.position.z, -281, -278);
            Assert.True(enemy.health < 100 && mate.health == 100);
            NoErrors();
        }

        [Fact]
        public void AreaDamage_FallsWithDistance_SparesTeammatesAndSpawnProtectedPlayers()
        {
            mgCar car = Play();
            mgCar near = Bot("red", new Vector3(-4, 0.8f, -250));
            mgCar far = Bot("red", new Vector3(8, 0.8f, -250));
            mgCar mate = Bot("blue", new Vector3(0, 0.8f, -254));
            // an enemy on foot, not in a car
            GameObject foot = new GameObject("OnFoot");
            foot.transform.position = new Vector3(4, 0.8f, -250);
            // The kinematic rigidbody keeps the walker in place without physics moving it.
            foot.AddComponent<Rigidbody>().isKinematic = true;
            PlayerEntity walker = foot.AddComponent<PlayerEntity>();
            Player walkerPlayer = foot.AddComponent<Player>();
            walkerPlayer.init(false, 99, 99, 0, true);
            walkerPlayer.assignTeam("red");
            // Listed with the bots like the other players in the match.
            G.botManager.bots.Add(walkerPlayer);
            Fire(Rocket(), Client, new Vector3(0, 1.4f, -250), new Vector3(0, 1.4f, 0)).explode();
            // -damage / (distance / 2 x 0.1): 4 at 4 -> 20, at 8 -> 10
            Assert.Equal(80, near.health, 0);
            Assert.Equal(80, walker.health, 0);
            Assert.Equal(90, far.health, 0);
            Assert.Equal(100, mate.health);

            // a bot's rocket spares the client for 5 s after its (re)spawn
            Place(car, new Vector3(0, 0.8f, -300));
            // Place counts as a respawn, so the client's spawn protection starts again.
            Assert.True(Client.secsSinceKilled < 1);
            // The bot's rocket bursts 4 units in front of the car, which would cost 20 health
            // without protection.
            Fire(Rocket(), near.player, new Vector3(0, 1.4f, -296), car.transform.position).explode();
            Assert.Equal(100, car.health);
            // Once 5 s have passed the protection is over, and the same shot now hurts the car.
            Host.RunSeconds(5);
            Fire(Rocket(), near.player, new Vector3(0, 1.4f, -296), car.transform.position).explode();
            Assert.True(car.health < 100);
            NoErrors();
        }

        // A shot without a rigidbody: moved by mgProjectile itself and hitting by rays, with bullet holes
        // for the tags it marks.
        static GameObject Bullet()
        {
            GameObject b = Host.CreatePrefab("Bullet");
            GameObject blue = new GameObject("blueFX"), red = new GameObject("redFX");
            blue.AddComponent<Light>();
            red.AddComponent<Light>();
            blue.transform.SetParent(b.transform);
            red.transform.SetParent(b.transform);
            mgProjectile p = b.AddComponent<mgProjectile>();
            p.blueFX = blue;
            p.redFX = red;
            // Both arrays are empty, so no impact prefab or damage blast is spawned; only the
            // splash and the per-tag impacts remain.
            p.impactPrefabs = p.damageBlasts = new GameObject[0];
            p.fx_splash = Host.CreatePrefab("Splash");
            foreach (string tag in new[] { "Wall", "ExplosiveMine", "ForceField-red", "SoccerBall" })
                p.impactObjects.Add(Host.CreatePrefab(tag));
            return b;
        }

        static GameObject Target(string name, string tag, Vector3 pos)
        {
            GameObject g = new GameObject(name);
            g.tag = tag;
            g.transform.position = pos;
            // A 4-unit box is wide enough that a shot aimed at its centre from 20 units away
            // cannot miss.
            g.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
            return g;
        }

        [Fact]
        public void RayShot_HitsBuildingsMinesForceFieldsBalls_SplashesInWater()
        {
            Play();
            GameObject bullet = Bullet();
            // no team lights on this shot, fired while the frame rate is low
            mgProjectile shot = bullet.GetComponent<mgProjectile>();
            shot.blueFX = shot.redFX = null;
            G.fpsAvg = 40;
            Vector3 at = new Vector3(0, 2, -150);
            // The four targets stand 20 units from `at` in the four directions, so each shot
            // reaches only the target it is aimed at.
            Building house = Target("House", "Wall", at + Vector3.right * 20).AddComponent<Building>();
            ExplosiveMine mine = Target("Mine", "ExplosiveMine", at + Vector3.left * 20).AddComponent<ExplosiveMine>();
            GameObject field = Target("Field", "ForceField-red", at + Vector3.forward * 20);
            FadeShader fade = field.AddComponent<FadeShader>();
            GameObject ballObj = Target("Ball", "SoccerBall", at + Vector3.back * 20);
            ballObj.AddComponent<Rigidbody>().useGravity = false;
            mgNetBall ball = ballObj.AddComponent<mgNetBall>();

            Fire(bullet, Client, at, house.transform.position);
            Fire(bullet, Client, at, field.transform.position);
            Fire(bullet, Client, at, ballObj.transform.position);
            mgProjectile toMine = Fire(bullet, Client, at, mine.transform.position);
            Host.RunFrames(5);
            Assert.Equal(99, house.health);
            Assert.NotNull(house.transform.Find("Wall(Clone)"));
            Assert.Equal(0.5f, fade.alpha, 1);
            // The shot aimed along -z pushed the ball on faster than 10 units per second.
            Assert.True(ball.rb.velocity.z < -10);
            // a mine younger than 2 s stops the shot unharmed
            Assert.True(toMine && !mine.hasExploded);
            Host.RunSeconds(2);
            // Two seconds later the force field's alpha is back to where it started, and the mine
            // is now old enough to be hit.
            Assert.Equal(fade.origAlpha, fade.alpha);
            Fire(bullet, Client, at, mine.transform.position);
            Host.RunFrames(5);
            // `!mine` uses Unity's bool conversion: the mine component has been destroyed after
            // the explosion.
            Assert.True(mine.hasExploded && !mine);

            // Fired straight down from 10 units up; the test expects a splash rather than a ground
            // impact.
            mgProjectile wet = Fire(bullet, Client, new Vector3(200, 10, 0), new Vector3(200, -10, 1));
            Until(() => !wet.alive, 1, "the splash");
            Assert.NotNull(GameObject.Find("Splash(Clone)"));
            NoErrors();
        }

        [Fact]
        public void RayShot_OnPlayers_SpawnAndTeammateProtection_HitBoxDamage()
        {
            mgCar car = Play();
            GameObject bullet = Bullet();
            mgCar enemy = Bot("red", new Vector3(0, 0.8f, -280));
            mgCar mate = Bot("blue", new Vector3(20, 0.8f, -290));
            // Freezing keeps both bots where they were placed while the bullets fly.
            enemy.startFreezeMode();
            mate.startFreezeMode();
            // The Blood tag and the HitBox make the ray treat the enemy as a body that can be hit.
            enemy.gameObject.tag = "Blood";
            enemy.gameObject.AddComponent<HitBox>();
            Vector3 at = new Vector3(0, 1.4f, -310);
            // a freshly spawned bot is not protected; the freshly spawned client is, from a bot's shot
            Fire(bullet, Client, at, enemy.transform.position + Vector3.up * 0.6f);
            Host.RunFrames(5);
            // One hit takes the bot from 100 to 96; a bot's protection does not start at its spawn
            // the way the client's does.
            Assert.Equal(96, enemy.health);
            Fire(bullet, enemy.player, new Vector3(0, 1.4f, -285), car.transform.position + Vector3.up * 0.6f);
            Host.RunFrames(5);
            Assert.Equal(100, car.health);
            Assert.Contains("infoTxt(Clone): (Spawn Protected)", Screen());

            // Waits out the client's spawn protection before the teammate check.
            Host.RunSeconds(5);
            Fire(bullet, Client, at, mate.transform.position + Vector3.up * 0.6f);
            Host.RunFrames(5);
            Assert.Equal(100, mate.health);
            Assert.Contains("infoTxt(Clone): (TeamMate Protected)", Screen());
            Assert.Contains("infoTxt(Clone): (TeamMate)", Screen());

            Fire(bullet, Client, at, enemy.transform.position + Vector3.up * 0.6f);
            Host.RunFrames(5);
            Assert.Equal(92, enemy.health);
            // The second hit takes health from 96 to 92, and the info text shows -40.
            Assert.Contains("infoTxt(Clone): -40", Screen());
            NoErrors();
        }
    }
}
