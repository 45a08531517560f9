// Issue 10: energy drops and pickups, the lane icons, power-up bars and charge gauge, and the boosts.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;
using Lane = UIPositionActive.OptionType;

public class EnergyTests : Play
{
    // lane centres by the player's viewport height (camera size 5: y = -5..5)
    static readonly Vector2 collectLane = new Vector2(0, -4), attackLane = new Vector2(0, -1),
        bulletLane = new Vector2(0, 1), energyLane = new Vector2(0, 4);

    static void Battle(Vector2 player)
    {
        Menu();                              // the title intro
        PM.gameState.Value = State.battle;
        PM.playerPosition.Value = player;
        Frames(1);
    }

    static EnergyItem[] Items() => Object.FindObjectsOfType<EnergyItem>();

    /// <summary>
    /// Each pickup logs one EnergySE2 line, so the count of such lines is the count of pickups.
    /// </summary>
    int Pickups() => log.ToString().Split('\n').Count(l => l.Contains("SE SE/EnergySE2"));

    static int[] Counters() => new[] { PM.AttackBoostCount.Value, PM.bulletBoostCount.Value, PM.collectBonusCount.Value, PM.ChargeBoostCount.Value };

    /// <summary>What the pickup frame added to the attack, bullet, collect and charge counters (GameTimerSet also adds
    /// one to the current lane each 0.4 s of battle, so counters are compared over that frame only).</summary>
    int[] gain;

    /// <summary>Steps until a pickup sounds (at most n frames); returns the frames taken.</summary>
    int UntilPickup(int n)
    {
        int before = Pickups();
        for (int i = 1; i <= n; i++)
        {
            var counters = Counters();
            Frames(1);
            // gain is after minus before, over the pickup frame only.
            if (Pickups() > before) { gain = Counters().Zip(counters, (a, b) => a - b).ToArray(); return i; }
        }
        // -1 when nothing was picked up within n frames.
        return -1;
    }

    const string Fire = "<Mouse>/leftButton";
    static Transform Ship => GameObject.Find("Player").transform;


    [Fact]
    public void DropDriftsAndIsCollectedIntoTheLaneThePlayerIsIn()
    {
        Battle();
        InputSystem.Press(Fire);                   // firing: no auto-collect
        Frames(2);
        Assert.Equal(Lane.attackBoost, PM.optionType);
        DropItemManager.Instance.CreateEnergyItem(new Vector2(4, -1), new Vector2(4, -1));
        Frames(120);
        var item = Assert.Single(Items());
        Assert.Equal(4f, item.transform.position.x, 2);
        Assert.InRange(item.transform.position.y, -2.5f, -1.5f); // landed at y -1, then drifts down
        Assert.Equal(0, Pickups());

        // the ship flies at it: within the collect distance it is drawn in and counts for the ship's lane
        InputSystem.Press("<Keyboard>/d");
        int frames = UntilPickup(60);
        InputSystem.Release("<Keyboard>/d");
        Assert.InRange(frames, 1, 60);
        Assert.Empty(Items());
        Assert.Equal(new[] { 1, 0, 0, 0 }, gain);

        // up into the top lane; far away, it is drawn in once the ship stops firing (auto-collect)
        Press("<Keyboard>/w", 60);
        Release("<Keyboard>/w");
        Assert.Equal(Lane.energyBoost, PM.optionType);
        DropItemManager.Instance.CreateEnergyItem(new Vector2(-5, -3), new Vector2(-6, -3));
        Frames(30);
        Assert.Single(Items());
        InputSystem.Release(Fire);
        Assert.InRange(UntilPickup(60), 10, 60);   // 0.15 s without firing, then 0.5 s
        Assert.Equal(new[] { 0, 0, 0, 1 }, gain);

        // items left when the battle ends vanish
        InputSystem.Press(Fire);
        Frames(2);
        DropItemManager.Instance.CreateEnergyItem(new Vector2(-5, -3), new Vector2(-6, -3));
        Frames(2);
        PM.gameState.Value = State.battleEnd;
        Frames(2);
        Assert.Empty(Items());
        // Only the two earlier pickups sounded; the third item vanished at battleEnd without
        // counting.
        Assert.Equal(2, Pickups());
    }

    [Fact]
    public void LaneIconsOpenBarsFillAndChargeSegmentsBeep()
    {
        Battle(attackLane);
        PM.AttackBoostCount.Value = 50;
        PM.bulletBoostCount.Value = 20;
        Frames(30);
        // An open lane line has y scale 1, a closed one 0.25.
        Assert.Equal(1f, GameObject.Find("AttackLine").transform.localScale.y, 2);   // open
        Assert.Equal(0.25f, GameObject.Find("BulletLine").transform.localScale.y, 2); // closed
        // The fill is count / 200: 50 gives 0.25.
        Assert.Equal(PM.AttackBoostCount.Value / 200f, Find<Image>("AttackLeft").fillAmount, 2); // 100 fills half
        // 30 frames is 0.5 s, so the lane tick each 0.4 s may have added one or two.
        Assert.InRange(PM.AttackBoostCount.Value, 50, 52);
        Assert.Equal(PM.AttackBoostCount.Value, Find<Slider>("AttackBar").value);
        Assert.Equal(20f, Find<Slider>("BulletBar").value);
        Assert.Equal(Color.white, Find<Image>("AttackIcon").color);
        Assert.NotEqual(Color.white, Find<Image>("BulletIcon").color);

        PM.playerPosition.Value = bulletLane;
        Frames(30);
        Assert.Equal(Lane.bulletBoost, PM.optionType);
        Assert.Equal(0.25f, GameObject.Find("AttackLine").transform.localScale.y, 2);
        Assert.Equal(1f, GameObject.Find("BulletLine").transform.localScale.y, 2);
        Assert.Equal(Color.white, Find<Image>("BulletIcon").color);

        // five parry successes: every lane opens and a pickup feeds them all
        PM.successes.Value = 5;
        Frames(30);
        Assert.Equal(Lane.allBoost, PM.optionType);
        Assert.True(GameObject.Find("AllBoostImage").activeSelf);
        Assert.Equal(1f, GameObject.Find("CollectLine").transform.localScale.y, 2);
        PM.itemKaisyu.Value = true;
        DropItemManager.Instance.CreateEnergyItem(Vector2.zero, Vector2.one);
        Assert.InRange(UntilPickup(60), 1, 60);
        Assert.Equal(new[] { 1, 1, 1, 1 }, gain);

        // charge 2.5 of 5: two segments full (each beeps once), the third half
        PM.ChaffChrge.Value = 2.5f;
        Frames(1);
        var segs = Enumerable.Range(0, 5).Select(i => Find<Slider>("ChargeSegment" + i)).ToArray();
        Assert.Equal(new[] { 1f, 1f, 0.5f, 0f, 0f }, segs.Select(s => s.normalizedValue).ToArray());
        Assert.Equal(2, log.ToString().Split('\n').Count(l => l.Contains("Beep Low Pitch 03")));
    }

    [Fact]
    public void LaneLineReturnsToItsOwnSizeAfterItsBoostPulse()
    {
        Battle(bulletLane);
        Frames(30);
        // The attack line pulses for the boost but must shrink back to 0.25, as the ship is not in
        // its lane.
        PM.boostAttack.Value = 1;                 // an attack boost while the ship is in the bullet lane
        Frames(30);
        Assert.Equal(0.25f, GameObject.Find("AttackLine").transform.localScale.y, 3); // closed again
    }

    [Fact]
    public void ItemBeingDrawnInWhenTheLastRoundEndsCountsNothing()
    {
        Battle();                                 // the ship idles: auto-collect draws the drop in
        DropItemManager.Instance.CreateEnergyItem(new Vector2(4, 3), new Vector2(4, 3));
        Frames(10);
        // Both states are set in one frame, as when the last round ends; the item being drawn in
        // must not count.
        PM.gameState.Value = State.battleEnd;     // the last round's end: battleEnd, then result in the same frame
        PM.gameState.Value = State.result;
        Frames(60);
        Assert.Empty(Items());
        Assert.Equal(0, Pickups());
    }

    [Fact]
    public void EveryHundredOfALaneBecomesItsBoostThatTheShotsShow()
    {
        Battle();
        // 99 plus one pickup reaches 100, which turns into one attack boost.
        PM.AttackBoostCount.Value = 99;          // the ship idles: auto-collect draws the drop in
        DropItemManager.Instance.CreateEnergyItem(Vector2.zero, Vector2.one);
        Assert.InRange(UntilPickup(60), 1, 60);
        Frames(5);
        Assert.Equal(1, PM.boostAttack.Value);
        Assert.InRange(PM.AttackBoostCount.Value, 0, 2); // the rest is kept
        Assert.Equal(2, PM.damage.Value);                      // baseAttack 100 × 2 / 100
        Assert.Contains("Beep Low Pitch 20", log.ToString());  // the lane icon pulses

        Press("<Keyboard>/w", 20);               // up into the bullet lane
        Release("<Keyboard>/w");
        Assert.Equal(Lane.bulletBoost, PM.optionType);
        PM.bulletBoostCount.Value = 99;
        DropItemManager.Instance.CreateEnergyItem(Vector2.zero, Vector2.one);
        Assert.InRange(UntilPickup(60), 1, 60);
        Frames(5);
        // Two player bullets sit 0.25 either side of the ship.
        Assert.Equal(2, PM.playerBulletCount.Value);
        Press(Fire, 7);                          // two shots side by side now
        var xs = Object.FindObjectsOfType<Bullet>().Select(b => b.transform.position.x - Ship.position.x).OrderBy(x => x).ToArray();
        Assert.Equal(new[] { -0.25f, 0.25f }, xs.Select(x => (float)System.Math.Round(x, 2)));

        // a collect boost draws items in from farther (collectDistance 1.5 + 0.2 × boost): 1.8 away while firing
        var from = (Vector2)Ship.position + new Vector2(1.8f, 0);
        DropItemManager.Instance.CreateEnergyItem(from, from);
        Assert.Equal(-1, UntilPickup(60));
        PM.collectBonusCount.Value = 250;
        Assert.InRange(UntilPickup(30), 1, 30);
        Assert.Equal(2, PM.boostCollectDistance.Value);
        Assert.Equal(50, PM.collectBonusCount.Value);
        Release(Fire);
    }
}
