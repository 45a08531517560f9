// Issue 9: parry, shield and impact; the penalty for a miss or a hit.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class ParryTests : Play
{
    /// <summary>
    /// Parry is the right button under the Keyboard&amp;Mouse scheme, as no pad is added in these
    /// tests.
    /// </summary>
    const string Parry = "<Mouse>/rightButton";

    /// <summary>The boss stunned (its shield broken): GameTimerSet slows the game down over 2 s, opens the window
    /// (setsunaOn), the lock-on mark shakes setTimer s and starts the count-down, then after setTimer s comes the lock-on.</summary>
    static void LockedOn()
    {
        Battle();
        EM.stan.Value = true;
        // The loop is bounded, so a lock-on that never comes exits quietly. The caller's own
        // asserts then fail.
        for (int i = 0; i < 400 && !PM.lockOn.Value; i++) Frames(1);
    }

    /// <summary>
    /// Counts log lines containing s. Each test has its own log, so a count of 1 means exactly one
    /// play in this test.
    /// </summary>
    int Count(string s) => log.ToString().Split('\n').Count(l => l.Contains(s));

    static string Prompt() => Find<TextMeshProUGUI>("InpactText").text;

    [Fact]
    public void JustParryRaisesTheShieldAndCountsTheCombo()
    {
        Battle();
        EM.stan.Value = true;
        Frames(60);
        // After 60 frames the slowdown is under way but not finished, hence a range rather than a
        // value.
        Assert.InRange(PM.gameSpeed, 0.1f, 0.9f);     // slow motion
        var mark = GameObject.Find("LockOnMark");
        Assert.NotNull(mark);                          // closing in on the ship
        for (int i = 0; i < 120 && !PM.setsunaOn.Value; i++) Frames(1);
        Frames(10);
        Assert.True(Find<Image>("SliceLine").fillAmount > 0.5f);
        for (int i = 0; i < 300 && !PM.lockOn.Value; i++) Frames(1);
        Frames(1);
        Assert.Equal(1, Count("SE SE/Lockpipipi"));
        Assert.True(mark.activeSelf);
        Assert.Equal(Color.red, mark.GetComponent<SpriteRenderer>().color);
        Assert.Equal(Color.red, Find<Image>("SliceLine").color);

        // A press held two frames inside the lock-on window is the just timing.
        Press(Parry, 2);
        Release(Parry, 2);
        Assert.Equal(1, Count("SE SE/AddParrieSucces"));
        Assert.True(PM.inpactAttack.Value);
        Assert.False(PM.lockOn.Value);
        Assert.False(mark.activeSelf);
        Assert.Equal(1, PM.successes.Value);
        Assert.Equal(1, PM.SuccesseshighScore.Value);
        Assert.Equal("NICE", PM.succecText);
        Assert.Equal("<rotate=90>迎撃", Prompt());
        Assert.True(Find<CircleCollider2D>("Shield").enabled);
        Assert.True(Find<SpriteRenderer>("Shield").material.GetFloat("_Scale") > 0f);
        Assert.InRange(Find<Slider>("ShieldSlider").value, 0.8f, 1f);  // the timing gauge drains from full

        // The shield closes within a second of game frames.
        Frames(60);
        Assert.False(PM.shieldAction.Value);
        Assert.False(Find<CircleCollider2D>("Shield").enabled);
    }

    [Fact]
    public void ImpactFiresItsRingShowsTheDamageFlashesGreyThenEnds()
    {
        LockedOn();                          // stunned boss: the homing shots take its HP
        var ring = Find<CircleCollider2D>("ImpactAttack");
        var backdrop = Find<Image>("InpactOffImage");
        ColorAdjustments gray = null;
        Find<Volume>("GrayVolume").profile.TryGet(out gray);
        Press(Parry);
        Release(Parry, 9);                   // actionDelay 0.1 s, then the hit-stop
        Assert.Equal(1, Count("SE SE/Doon3"));
        Assert.Equal(1, Count("SE SE/AddCounterCustam2"));
        Assert.True(PM.gameSpeed < 0.25f);
        Assert.True(ring.enabled);
        Assert.True(Object.FindObjectsOfType<HormingBullet>().Length >= 60);
        Assert.True(EM.toatalDamage.Value > 0);
        var damage = Find<TextMeshProUGUI>("ImpactDamage0");
        Assert.EndsWith("DAMAGE", damage.text);
        Assert.True(backdrop.color.a < 0.5f); // switched off while the banner shows
        Frames(25);
        Assert.False(gray.active);
        Frames(15);                          // 0.65 s after the impact: grey for 0.2 s
        Assert.True(gray.active);
        Assert.Equal(15f, ring.radius, 1);
        Assert.Equal(-100f, gray.saturation.value);
        Frames(15);
        Assert.False(gray.active);
        Assert.Equal(1f, PM.gameSpeed);
        Frames(40);                          // inpactTime 1.5 s
        Assert.Equal(EM.toatalDamage.Value + "DAMAGE", damage.text); // counted up to the total (1 s)
        Assert.False(PM.inpactAttack.Value);
        Assert.False(ring.enabled);
        Frames(120);
        Assert.False(damage.gameObject.activeSelf);
        Assert.Equal(1f, backdrop.color.a, 2); // back on
    }

    [Fact]
    public void GuardBreaksTheComboAndALateParryCostsThePenaltyShot()
    {
        LockedOn();
        // Both start at 3, so the guard's reset of successes to 0 is visible while the high score
        // stays at 3.
        PM.successes.Value = PM.SuccesseshighScore.Value = 3;
        PM.setsunaTime.Value = 0.5f;         // past setsunaMin 0.35, within setsunaMax 0.8: a guard
        Press(Parry);
        Release(Parry, 5);
        Assert.Equal(1, Count("SE SE/Shield"));
        Assert.True(PM.shieldAction.Value);
        Assert.False(PM.inpactAttack.Value);
        Assert.Equal(0, PM.successes.Value);
        Assert.Equal(3, PM.SuccesseshighScore.Value);
        Assert.Equal(0.3f, Find<Slider>("JustSlider").value, 3);       // the just window at the gauge's end
        Frames(60);                          // the shield closes before its gauge reaches the just window
        Assert.False(PM.shieldAction.Value);
        Assert.False(PM.inpactAttack.Value);

        float limit = PM.limitTimer.Value;
        // Lock-on is forced with setsunaTime past setsunaMax 0.8, so the miss penalty comes
        // without any press.
        PM.lockOn.Value = true;
        PM.setsunaTime.Value = 0.9f;         // too late
        Frames(2);
        Assert.Equal(1, Count("SE SE/ShotGunFire"));
        // At 60 steps a second, two frames cost about 0.033 s on top of the 20, inside the 0.1
        // window.
        Assert.InRange(PM.limitTimer.Value, limit - 20.1f, limit - 20f); // (the clock runs on)
        // The penalty adds up. 20 after this miss, 40 after the early press below.
        Assert.Equal(20f, PM.hitMinusCount.Value);
        Assert.False(PM.missGird.Value);
        Assert.False(PM.lockOn.Value);
        Frames(3);
        Assert.Equal("<rotate=90>失敗", Prompt());
        Frames(20);
        Assert.Equal((Vector3)PM.playerPosition.Value, GameObject.Find("PenaltyShot").transform.position);

        // The window is open but there is no lock-on yet, so a press now counts as early and costs
        // the same 20.
        PM.setsunaOn.Value = PM.fireCountDown.Value = true; // too early: before the lock-on
        Press(Parry);
        Release(Parry, 2);
        Assert.Equal(2, Count("SE SE/ShotGunFire"));
        Assert.Equal(40f, PM.hitMinusCount.Value);
    }

    [Fact]
    public void LockOnMarkComesInFromItsRingRoundTheShipEachStun()
    {
        LockedOn();
        for (int i = 0; i < 120 && PM.lockOn.Value; i++) Frames(1); // no parry: the miss hides the mark
        Frames(60);
        var mark = Object.FindObjectsOfType<LockOnMark>(true).Single().transform;
        var ship = GameObject.Find("Player").transform.position;
        EM.stan.Value = false;               // the stun runs out; the next one slows the game again
        Frames(2);
        EM.stan.Value = true;
        Frames(5);
        Assert.True(mark.gameObject.activeSelf);
        // The mark's distance is 3 scaled by gameSpeed, checked to one decimal.
        Assert.Equal(3f * PM.gameSpeed, Vector2.Distance(mark.position, ship), 1); // startDistance 3, closing in
    }

    [Fact]
    public void EnemyBulletOnTheShipCostsTimeAndShowsTheHit()
    {
        Battle();
        float limit = PM.limitTimer.Value;
        var ship = (Vector2)GameObject.Find("Player").transform.position;
        BulletManager.Instance.EnemyNormalBullet(ship + new Vector2(-1.5f, -0.5f), 0f); // (spawned plusePos 0.5 up)
        for (int i = 0; i < 60 && !PM.playerHit.Value; i++) Frames(1);
        Assert.True(PM.playerHit.Value);
        Frames(3);
        // A bullet hit costs 0.5 s, against 20 for a missed parry.
        Assert.Equal(0.5f, PM.hitMinusCount.Value);
        Assert.True(PM.limitTimer.Value <= limit - 0.5f);
        Assert.Equal(1, Count("SE SE/AddHiTDCustam"));
        Assert.Equal("<rotate=90>被弾", Prompt());
    }
}
