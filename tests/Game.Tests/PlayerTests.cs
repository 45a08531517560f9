using System.Linq;
using UnityEngine;
using Xunit;
using State = PlayerManager.GameState;

public class PlayerTests : Play
{
    const string Fire = "<Mouse>/leftButton", Parry = "<Mouse>/rightButton";
    static Transform Ship => GameObject.Find("Player").transform;

    /// <summary>
    /// Pooled copies carry the "(Clone)" suffix. With active false, the hidden ones waiting in the
    /// pool are counted too.
    /// </summary>
    static T[] Clones<T>(string name, bool active = true) where T : Component =>
        Object.FindObjectsOfType<T>(true).Where(c => c.name == name + "(Clone)" && (!active || c.gameObject.activeInHierarchy)).ToArray();

    /// <summary>
    /// Counts log lines that contain text. Each SE play is one line.
    /// </summary>
    int Count(string text) => log.ToString().Split('\n').Count(l => l.Contains(text));

    [Fact]
    public void ShipFliesInThenMovesAndStaysOnScreen()
    {
        Menu();
        Assert.True(Ship.position.y < -5); // parked below the screen
        PM.gameState.Value = State.battleStart;
        Frames(65);
        // Viewport (0.5, 0.3) maps to world (0, -2) with this camera.
        Assert.Equal(new Vector3(0, -2, 0), Ship.position); // viewport (0.5, 0.3)
        Assert.Equal((Vector2)Ship.position, PM.playerPosition.Value);

        // D stays held through Ready, so movement starts exactly when battle begins.
        Press("<Keyboard>/d", 30);  // not in battle yet: no move
        Assert.Equal(0f, Ship.position.x);
        Ready();
        Assert.Equal(0f, Ship.position.x);
        // 8 units a second for 30 frames (0.5 s) gives x 4.
        Frames(30);                 // 8 units/s for 0.5 s
        Assert.Equal(4f, Ship.position.x, 1);
        // Unlike Press, this steps no frame, so the next Frames(30) is the whole span. At half
        // speed that is 4 × 0.5 = 2 more, giving x 6.
        InputSystem_Press(Parry);   // held Parry halves the speed
        Frames(30);
        Assert.Equal(6f, Ship.position.x, 1);
        InputSystem_Release(Parry);
        Press("<Keyboard>/w", 120);
        var vp = Camera.main.WorldToViewportPoint(Ship.position);
        // The clamp is 0.99 of the viewport, just inside the edge.
        Assert.Equal(0.99f, vp.x, 2);  // clamped to the right and top edges
        Assert.Equal(0.99f, vp.y, 2);
        Release("<Keyboard>/d");
        Release("<Keyboard>/w");
    }

    [Fact]
    public void PadDpadMovesTheShip()
    {
        Battle();
        // The dpad moves the same 4 units in 30 frames as the keyboard.
        Press("<Gamepad>/dpad/right", 30);
        Assert.Equal(4f, Ship.position.x, 1);
        Release("<Gamepad>/dpad/right");
    }

    /// <summary>
    /// The name is written out because this file has no using for UnityEngine.InputSystem.
    /// </summary>
    static void InputSystem_Press(string path) => UnityEngine.InputSystem.InputSystem.Press(path);
    static void InputSystem_Release(string path) => UnityEngine.InputSystem.InputSystem.Release(path);

    [Fact]
    public void FireShootsAtTheDataIntervalFromThePools()
    {
        Battle();
        Ship.position = new Vector3(-6, -2, 0); // away from the boss
        Press(Fire, 70);
        // 70 frames with a shot every 7 frames gives 10 shots.
        Assert.Equal(10, Count("SE SE/NormalShot2")); // wait 0.1 s: one shot each 7 frames
        var shots = Clones<Bullet>("PlayerBullet");
        Assert.NotEmpty(shots);
        Assert.All(shots, s => Assert.Equal(-6f, s.transform.position.x, 1)); // straight up
        Release(Fire, 60);
        Assert.Empty(Clones<Bullet>("PlayerBullet"));                 // off screen: back in the pool
        // Fewer than 10 copies exist for 10 shots, so the pool reuses them.
        Assert.True(Clones<Bullet>("PlayerBullet", false).Length < 10); // reused, not one per shot

        PM.playerBulletCount.Value = 3; // side by side, 0.5 apart
        Press(Fire, 8);
        var xs = Clones<Bullet>("PlayerBullet").Select(s => s.transform.position.x).OrderBy(x => x).ToArray();
        // Rounded to 2 places so float drift does not break the exact compare.
        Assert.Equal(new[] { -6.5f, -6f, -5.5f }, xs.Select(x => (float)System.Math.Round(x, 2)));
        Release(Fire, 60);

        PM.inpactAttack.Value = true;   // impact attack: homing shots, optionBulletCount each, at twice the rate
        Press(Fire, 8);
        Assert.Equal(2, Count("SE SE/Laiser"));
        Assert.Equal(4, Clones<HormingBullet>("HomingBullet").Count(h => Vector2.Distance(h.transform.position, Ship.position) < 0.9f)); // inside the impact's ring (1.5)
        Release(Fire);
    }

    [Fact]
    public void ShotOnTheStunnedBossTakesPMDamageAndShowsTheHitEffect()
    {
        Battle();
        // The ship is placed straight under the boss, so the single shot must hit it.
        Ship.position = new Vector3(EM.boss.transform.position.x, -2, 0);
        EM.stan.Value = true;                                 // stunned: shots take PM.damage off the boss HP
        PM.damage.Value = 3;
        // Seven frames is one interval, so exactly one shot leaves, which Single() relies on.
        Press(Fire, 7);
        Release(Fire);
        var shot = Clones<Bullet>("PlayerBullet").Single();
        for (int i = 0; i < 60 && shot.gameObject.activeSelf; i++) Frames(1);
        Assert.False(shot.gameObject.activeSelf);             // hit: back to its pool
        Assert.Equal(EM.bossMaxHP.Value - 3, EM.bossHP.Value);
        Assert.Equal(3, EM.toatalDamage.Value);
        var effect = Clones<Unit>("BossHitEffect").Single();  // barrier-hit effect at the hit
        Assert.Equal(shot.transform.position.y, effect.transform.position.y, 1);
        Frames(12);
        Assert.False(effect.gameObject.activeSelf);           // RamainHitCollision hides it
    }

    [Fact]
    public void ShotsLeaveWhenTheBattleEnds()
    {
        Battle();
        Ship.position = new Vector3(-6, -2, 0);
        Press(Fire, 20);
        Assert.NotEmpty(Clones<Bullet>("PlayerBullet"));
        PM.gameState.Value = State.battleEnd;
        Frames(1);
        Assert.Empty(Clones<Bullet>("PlayerBullet"));
        Release(Fire);
    }

    [Fact]
    public void ParryReleasedWithChargeStartsTheOverDriveSweepUntilItsTimeRunsOut()
    {
        Battle();
        var od = GameObject.Find("ODAction").transform;
        // This is looked up including hidden objects, since the shield's parent starts off. The
        // parent is what the test toggles.
        var shield = Object.FindObjectsOfType<SpriteRenderer>(true).Single(s => s.name == "ODShieldSprite").transform.parent.gameObject;
        Ship.position = new Vector3(-3, -2, 0);
        // Lets the moved position register before the sweep reads it.
        Frames(1);
        Press(Parry);                   // holding Parry charges
        Assert.True(PM.chaffAciton.Value);
        Release(Parry);                 // released with nothing charged: no OverDrive
        Assert.False(PM.OverDrive.Value);
        Assert.False(PM.chaffAciton.Value);

        Press(Parry);
        // Both values are set while Parry is held, so the release sees a full charge.
        PM.ChaffChrge.Value = PM.ChargeGaugeMax; // gauge full
        PM.chaff.Value = PM.ChargeGaugeMax;
        Release(Parry);
        Assert.True(PM.OverDrive.Value);
        Assert.Equal(PM.ODTime.Value, PM.ODTimer.Value);
        Assert.Equal(1, Count("SE SE/AddCounterCustam"));
        Assert.True(shield.activeSelf);
        Assert.True(od.GetComponent<ObjectRotRock>().enabled);
        Frames(17);
        Assert.Equal(-3f, od.position.x);  // rises under the player
        Assert.Equal(-6f, od.position.y, 2); // first stage: root y -15 + pos.y 9
        Assert.InRange(od.GetComponent<BoxCollider2D>().size.y, 40f, 44f); // tall crash box, shrinking as ODTimer drains

        EndOverDrive();
        Frames(30);
        Assert.False(shield.activeSelf);
        Assert.False(od.GetComponent<ObjectRotRock>().enabled);
        Assert.Equal(new Vector3(0, -15, 0), od.position); // back at its origin below the screen
    }

    [Fact]
    public void AutoChargeSkillStartsOverDriveByItselfWhenTheGaugeFills()
    {
        Battle();
        ItemUnlockManager.Instance.Unlock(SkillType.PlayerAutoCharge); // as a skill pick does
        Frames(2);
        // The skill sets the gauge max to 3, and locking it again brings back 5.
        Assert.Equal(3, PM.ChargeGaugeMax);          // the skill's value
        Assert.True(PM.chaffAciton.Value);           // charging without Parry
        // 2 is below the max of 3 and must not trigger. 3 starts OverDrive and empties the charge.
        PM.ChaffChrge.Value = 2;
        Frames(2);
        Assert.False(PM.OverDrive.Value);
        PM.ChaffChrge.Value = 3;
        Frames(2);
        Assert.True(PM.OverDrive.Value);
        Assert.Equal(0f, PM.ChaffChrge.Value);
        EndOverDrive();
        Frames(60);
        Assert.True(PM.chaffAciton.Value);           // charging again

        ItemUnlockManager.Instance.Lock(SkillType.PlayerAutoCharge);
        Frames(2);
        Assert.Equal(5, PM.ChargeGaugeMax);          // back to manual OverDrive with Parry
        Assert.False(PM.chaffAciton.Value);
    }

    [Fact]
    public void SizeSkillTakesItsUpgradedValueFromTheDatabase()
    {
        Battle();
        var start = Ship.localScale;
        // This changes the database entry the Unlock below takes its value from.
        SkillDatabase.Instance.AllSkills.Single(s => s.skillType == SkillType.PlayerSizeDown).skillValue = 0.5f; // upgraded from 0.75
        ItemUnlockManager.Instance.Unlock(SkillType.PlayerSizeDown);
        Frames(2);
        Assert.Equal(start * 0.5f, Ship.localScale);
    }

    /// <summary>Runs until the battle clock has drained ODTimer (2 a second over the charge, 1 to 5) and GameTimerSet ends
    /// OverDrive at 0: after the sweep's rise and 0.5 s, ODTime 5 takes 2.5 s, or 12.5 s on a full gauge of 5.</summary>
    static void EndOverDrive()
    {
        // The bound is 1200 frames (20 s), above the 12.5 s of the longest run.
        for (int i = 0; i < 1200 && PM.OverDrive.Value; i++) Frames(1);
        Assert.False(PM.OverDrive.Value);
    }

    [Fact]
    public void SweepCrashesEnemyBullets()
    {
        Battle();
        Ship.position = new Vector3(-3, -2, 0);
        // Speed 0 keeps the bullet at (-3, 2), straight above the ship, in the sweep's path.
        EM.enemyShotSpeed = 0;
        BulletManager.Instance.EnemyNormalBullet(new Vector2(-3, 2));
        Frames(2);
        var bullet = Clones<EnemyBullet>("EnemyBullet").Single();
        Press(Parry);
        PM.ChaffChrge.Value = PM.chaff.Value = PM.ChargeGaugeMax;
        Release(Parry, 40);
        Assert.False(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void TurretOptionsEnterFollowTheShipAndFireWithIt()
    {
        Battle();
        Ship.position = new Vector3(-4, -2, 0);
        // One unlocked skill means two options.
        PM.UnLockSkillCount.Value = 1;  // two options per unlocked skill
        Frames(2);
        Assert.Equal(2, PM.createOption.Value);
        var turrets = Clones<TaretUnit>("TaretUnit");
        Assert.Equal(2, turrets.Length);
        Assert.Equal(15f, turrets[0].transform.position.x, 0);  // enters from the right
        Assert.Equal(-15f, turrets[1].transform.position.x, 0); // and from the left
        // 125 frames let both turrets arrive before the move.
        Frames(125);
        Press("<Keyboard>/d", 30);
        Release("<Keyboard>/d");
        var ship = (Vector2)Ship.position;
        // The turrets keep offsets of ±1.5 across and 0.3 down from the ship.
        Assert.Equal(ship + new Vector2(1.5f, -0.3f), (Vector2)turrets[0].transform.position);
        Assert.Equal(ship + new Vector2(-1.5f, -0.3f), (Vector2)turrets[1].transform.position);

        Press(Fire, 7);                 // one ship shot, optionBulletCount (2) from each turret
        // One ship shot plus 2 from each of the two turrets is 5.
        Assert.Equal(5, Clones<Bullet>("PlayerBullet").Length);
        Release(Fire);

        PM.createOption.Value = 1;      // fewer options: the extra one hides
        Frames(1);
        Assert.True(turrets[0].gameObject.activeSelf);
        Assert.False(turrets[1].gameObject.activeSelf);
    }

    [Fact]
    public void ShipFlashesWhileHit()
    {
        Battle();
        var sprite = GameObject.Find("PlayerSprite").GetComponent<SpriteRenderer>();
        Assert.Same(PM.BaseMat, sprite.material);
        PM.playerHit.Value = true;
        Frames(1);
        Assert.Equal("PlayerHitFlash", sprite.material.name);
        Assert.Equal(1, Count("SE SE/AddHiTDCustam"));
        PM.playerHit.Value = false;
        Frames(1);
        Assert.Same(PM.BaseMat, sprite.material);
    }
}
