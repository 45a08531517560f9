// Issue 10: energy drops and pickups, the lane icons, power-up bars and charge gauge, and the boosts.
using System.Linq;
using UnityEngine;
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
        Frames(2);
        PM.gameState.Value = State.battle;
        PM.playerPosition.Value = player;
        Frames(1);
    }

    static EnergyItem[] Items() => Object.FindObjectsOfType<EnergyItem>();

    int Pickups() => log.ToString().Split('\n').Count(l => l.Contains("SE SE/EnergySE2"));

    /// <summary>Steps until a pickup sounds (at most n frames); returns the frames taken.</summary>
    int UntilPickup(int n)
    {
        int before = Pickups();
        for (int i = 1; i <= n; i++) { Frames(1); if (Pickups() > before) return i; }
        return -1;
    }

    [Fact]
    public void DropDriftsAndIsCollectedIntoTheLaneThePlayerIsIn()
    {
        Battle(collectLane);
        Assert.Equal(Lane.collectBoost, PM.optionType);
        DropItemManager.Instance.CreateEnergyItem(new Vector2(3, -1), new Vector2(4, -1));
        Frames(120);
        var item = Assert.Single(Items());
        Assert.Equal(4f, item.transform.position.x, 2);
        Assert.InRange(item.transform.position.y, -2.5f, -1.5f); // landed at y -1, then drifts down
        Assert.Equal(0, Pickups());

        // the player flies close: it is drawn in and counts for the collect lane
        PM.playerPosition.Value = new Vector2(4, item.transform.position.y - 1.4f);
        Frames(1);
        Assert.InRange(UntilPickup(30), 1, 30);
        Assert.Empty(Items());
        Assert.Equal(1, PM.collectBonusCount.Value);
        Assert.Equal(0, PM.ChargeBoostCount.Value + PM.AttackBoostCount.Value + PM.bulletBoostCount.Value);

        // far away, auto-collect (not firing) draws it in; it counts for the lane the player is in then
        PM.playerPosition.Value = energyLane;
        DropItemManager.Instance.CreateEnergyItem(new Vector2(-5, -3), new Vector2(-6, -3));
        Frames(30);
        Assert.Single(Items());
        PM.itemKaisyu.Value = true;
        Assert.InRange(UntilPickup(60), 1, 60);
        Assert.Equal(1, PM.ChargeBoostCount.Value);
        Assert.Equal(1, PM.collectBonusCount.Value);

        // items left when the battle ends vanish
        PM.itemKaisyu.Value = false;
        DropItemManager.Instance.CreateEnergyItem(new Vector2(-5, -3), new Vector2(-6, -3));
        Frames(2);
        PM.gameState.Value = State.battleEnd;
        Frames(2);
        Assert.Empty(Items());
        Assert.Equal(2, Pickups());
    }

    [Fact]
    public void LaneIconsOpenBarsFillAndChargeSegmentsBeep()
    {
        Battle(attackLane);
        PM.AttackBoostCount.Value = 50;
        PM.bulletBoostCount.Value = 20;
        Frames(30);
        Assert.Equal(1f, GameObject.Find("AttackLine").transform.localScale.y, 2);   // open
        Assert.Equal(0.25f, GameObject.Find("BulletLine").transform.localScale.y, 2); // closed
        Assert.Equal(0.25f, Find<Image>("AttackLeft").fillAmount, 2);                 // 50 of 100 → half of 0.5
        Assert.Equal(50f, Find<Slider>("AttackBar").value);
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
        Assert.Equal(new[] { 51, 21, 1, 1 }, new[] { PM.AttackBoostCount.Value, PM.bulletBoostCount.Value, PM.collectBonusCount.Value, PM.ChargeBoostCount.Value });

        // charge 2.5 of 5: two segments full (each beeps once), the third half
        PM.ChaffChrge.Value = 2.5f;
        Frames(1);
        var segs = Enumerable.Range(0, 5).Select(i => Find<Slider>("ChargeSegment" + i)).ToArray();
        Assert.Equal(new[] { 1f, 1f, 0.5f, 0f, 0f }, segs.Select(s => s.normalizedValue).ToArray());
        Assert.Equal(2, log.ToString().Split('\n').Count(l => l.Contains("Beep Low Pitch 03")));
    }

    [Fact]
    public void EveryHundredOfALaneBecomesItsBoost()
    {
        Battle(attackLane);
        PM.AttackBoostCount.Value = 99;
        PM.itemKaisyu.Value = true;
        DropItemManager.Instance.CreateEnergyItem(Vector2.zero, Vector2.one);
        Assert.InRange(UntilPickup(60), 1, 60);
        Frames(5);
        Assert.Equal(1, PM.boostAttack.Value);
        Assert.Equal(0, PM.AttackBoostCount.Value);
        Assert.Equal(2, PM.damage.Value);                      // baseAttack 100 × 2 / 100
        Assert.Contains("Beep Low Pitch 20", log.ToString());  // the lane icon pulses

        PM.playerPosition.Value = bulletLane;
        PM.bulletBoostCount.Value = 99;
        DropItemManager.Instance.CreateEnergyItem(Vector2.zero, Vector2.one);
        Assert.InRange(UntilPickup(60), 1, 60);
        Frames(3);
        Assert.Equal(2, PM.playerBulletCount.Value);

        // a collect boost draws items in from farther: 1.8 away is out of reach at 1.5, within 1.5 + 0.2 × 2
        PM.itemKaisyu.Value = false;
        PM.playerPosition.Value = collectLane;
        var from = collectLane + new Vector2(1.8f, 0);
        DropItemManager.Instance.CreateEnergyItem(from, from);
        Assert.Equal(-1, UntilPickup(60));
        PM.collectBonusCount.Value = 250;
        Assert.InRange(UntilPickup(30), 1, 30);
        Assert.Equal(2, PM.boostCollectDistance.Value);
        Assert.Equal(51, PM.collectBonusCount.Value); // 50 kept, then the pickup
    }
}
