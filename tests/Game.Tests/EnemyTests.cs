using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;

public class EnemyTests : Play
{
    static Zako[] Zakos() => Object.FindObjectsOfType<Zako>();
    static EnemyBullet[] Shots() => Object.FindObjectsOfType<EnemyBullet>();
    static GameObject Boss => GameObject.Find("Boss");


    /// <summary>A player shot where the player's guns put one (BulletManager.NormalBullet), aimed up at pos.</summary>
    static void PlayerShotAt(Vector2 pos) => BulletManager.Instance.NormalBullet(pos + Vector2.down * 0.3f, 90);

    [Fact]
    public void WaveZakoMovesShootsAndDiesToPlayerShotsDroppingEnergy()
    {
        Frames(2);
        EM.hp = 1;
        Battle();
        Assert.Empty(Zakos());
        Frames(60 * 3 + 45); // enemyWaveCreateWait, then the fade-in
        var zako = Zakos().OrderBy(z => z.transform.position.y).First(); // the first one spawned
        Assert.Contains(zako.GetComponentInChildren<SpriteRenderer>().sprite, EM.enemyBodyTypes.Select(b => b.sprite));
        float y = zako.transform.position.y;
        // its pattern (once: shotRepeat / enemyCreateCount, rotDuration * 1.1 s after it appears): a shot where it is, away from the boss
        bool shot = false;
        // Only shots that are new this frame count; shots that already existed are carried in
        // seen.
        var seen = Shots().ToHashSet();
        for (int i = 0; i < 90 && !shot; i++)
        {
            Frames(1);
            var now = Shots();
            // Near the zako (under 0.6) and over 1 from the boss, so a boss shot is never taken
            // for the zako's.
            shot = now.Any(s => !seen.Contains(s) && Vector2.Distance(s.transform.position, zako.transform.position) < 0.6f
                                && Vector2.Distance(s.transform.position, Boss.transform.position) > 1f);
            seen = now.ToHashSet();
        }
        Assert.True(shot);
        Frames(30);
        Assert.True(zako.transform.position.y < y - 0.3f); // straight move (the first wave's EnemyData.Move): down

        int drops = Object.FindObjectsOfType<EnergyItem>().Length;
        // Stops at the first kill, so gekitui must be exactly 1 afterwards.
        for (int i = 0; i < 5 && PM.userData.gekitui == 0; i++) // its body's health: one to a few shots
        {
            PlayerShotAt(zako.transform.position);
            Frames(3);
        }
        Assert.Equal(1, PM.userData.gekitui);
        Assert.Equal("ZakoHitEffect", zako.GetComponentInChildren<SpriteRenderer>().material.name); // the hit flash
        Assert.Contains("SE SE/AddENEMY_DEAD_CUSTUM2mp3", log.ToString());
        Assert.True(Object.FindObjectsOfType<EnergyItem>().Length > drops);
        Frames(70); // outline fade, back to the pool
        Assert.False(zako.gameObject.activeSelf);
    }

    [Fact]
    public void ZakoAtTheBottomIsNotHitByTheParkedOverDriveSweep()
    {
        Battle();
        Frames(60 * 3 + 45);
        var zako = Zakos().First();
        zako.transform.position = new Vector3(0, -6.6f, 0); // low, above where the sweep waits
        Frames(10);
        Assert.Equal(0, PM.userData.gekitui);
        Assert.True(zako.gameObject.activeSelf);
    }

    [Fact]
    public void BossIntroFiresStunsBurstsAndEndsTheRoundAtZeroHp()
    {
        Menu();
        PM.gameState.Value = State.battleStart;
        Frames(100);
        Assert.Equal(3f, Boss.transform.position.y, 1); // dropped in to viewport y 0.8
        Assert.Equal(1f, Find<Image>("BossHPFill").fillAmount);
        var gauge = Find<Image>("BossShieldGauge").material;
        Assert.Equal(1f, gauge.GetFloat("_Slider"));

        PM.gameState.Value = State.battle;
        Frames(60);
        Assert.NotEmpty(Shots()); // BossAction's patterns
        Frames(240);
        Assert.NotEqual(new Vector3(0, 3, 0), Boss.transform.position); // BossAnimation's states

        // the player's shots chip the shield; at 0 the boss is stunned and the shield bursts
        EM.shield.Value = 2;
        PlayerShotAt(Boss.transform.position);
        Frames(2);
        Assert.Equal(1, EM.shield.Value);
        Assert.Equal(1f / EM.MaxShield.Value, gauge.GetFloat("_Slider"), 4); // the shield gauge follows
        PlayerShotAt(Boss.transform.position);
        Frames(4);
        Assert.True(EM.stan.Value);
        Assert.True(Find<SpriteRenderer>("BossShieldBurst").enabled);
        Assert.Contains("SE SE/Unuse/Multimedia Internet CD-Rom Flash Blast 21", log.ToString());

        // stunned: shots take HP; at 0 the round ends and the boss flies off
        PM.baseAttack.Value = 100 * 1000;
        PlayerShotAt(Boss.transform.position);
        Frames(4);
        Assert.Equal(1, PM.takeDownCount.Value);
        Assert.NotEqual(State.battle, PM.gameState.Value);
        Frames(100);
        Assert.True(PM.bossAnima);
    }

    [Fact]
    public void DelayedZakoTurnsDownAfterMovingItsDistanceFromWhereItAppears()
    {
        Battle();
        EM.move = EnemyData.Move.delayStaraight; // the wave's move: out to the side of the boss, then down
        Zako zako = null;
        for (int i = 0; i < 600 && zako == null; i++) // the second one: 1.5 left of the boss, heading left
        {
            Frames(1);
            // A z angle of 180 means the zako is heading left, out to the side before it turns
            // down.
            zako = Zakos().FirstOrDefault(z => Mathf.Abs(z.transform.eulerAngles.z - 180) < 0.01f);
        }
        var from = zako.transform.position;
        // Waits while it still heads left; the turn down ends the loop.
        for (int i = 0; i < 300 && Mathf.Abs(zako.transform.eulerAngles.z - 180) < 0.01f; i++) Frames(1);
        // √12 ≈ 3.46, so 3.4..3.6 allows for the last frame's step.
        Assert.InRange(Vector2.Distance(zako.transform.position, from), 3.4f, 3.6f); // √12 from where it appeared
    }

    [Fact]
    public void StunEndRefillsTheShieldAndClearsTheDamage()
    {
        Battle();
        // Shield 0 must set stan within two frames; damage 120 is there to see it cleared at the
        // stun's end.
        EM.shield.Value = 0;
        EM.toatalDamage.Value = 120;
        Frames(2);
        Assert.True(EM.stan.Value);
        EM.stan.Value = false; // what the stun timer does when it runs out
        Frames(2);
        Assert.Equal(EM.MaxShield.Value, EM.shield.Value);
        Assert.Equal(0, EM.toatalDamage.Value);
    }

    [Fact]
    public void CounterSkillFiresOptionBulletCountChaserShotsOnTheChaserLayer()
    {
        Battle();
        ItemUnlockManager.Instance.Unlock(SkillType.PlayerCounter); // the skill pick
        Frames(2);
        PM.playerHit.Value = true;
        Frames(2);
        var chasers = Boss.GetComponentsInChildren<Unit>().Where(u => u.gameObject.activeSelf).ToArray();
        Assert.Equal(PM.optionBulletCount.Value, chasers.Length); // 2, not 1
        Assert.All(chasers, u => Assert.Equal(9, u.gameObject.layer)); // in the Zako's and the boss's masks
    }
}
