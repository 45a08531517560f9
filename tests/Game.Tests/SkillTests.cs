/*
 * Drives the skill selection screen frame by frame through the shared Play harness. Each test
 * reaches the menu or sets PM.gameState directly, then waits a fixed number of frames so the card
 * animations can finish. It then clicks, presses pad buttons or unlocks skills, and checks the
 * card names, whether buttons respond, the unlock count, the state that follows and the sound log.
 * A card's skill is recovered by matching its shown name against the SkillDatabase.
 * ItemUnlockManager.Instance and PM are shared with the running game, so within a test the order
 * enter, wait, act, wait matters.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;

public class SkillTests : Play
{
    static ItemUnlockManager Unlocks => ItemUnlockManager.Instance;
    /// <summary>
    /// The database is looked up again on every access and copied into a new list, so callers can
    /// filter it freely.
    /// </summary>
    static List<SkillData> Skills => Object.FindObjectOfType<SkillDatabase>().AllSkills.ToList();
    static string CardName(int i) => Find<TextMeshProUGUI>($"SkillCard{i}Name").text;
    /// <summary>
    /// Single throws if no skill or more than one skill has the shown name, so a card with an
    /// unfilled or ambiguous name fails the test at this point.
    /// </summary>
    static SkillType CardSkill(int i) => Skills.Single(s => s.skillName == CardName(i)).skillType;
    /// <summary>
    /// GameObject.Find returns only active objects, so this is false both for a destroyed card and
    /// for one that is only hidden.
    /// </summary>
    static bool Shown(int i) => GameObject.Find($"SkillCard{i}") != null;
    /// <summary>
    /// The null-conditional gives null when nothing is selected, which the pad tests assert on
    /// directly.
    /// </summary>
    static string Selected => EventSystem.current.currentSelectedGameObject?.name;

    /// <summary>Enters skillSelect and waits until the cards have slid in and their masks opened.</summary>
    static void EnterSkillSelect()
    {
        PM.gameState.Value = State.skillSelect;
        Frames(70);
    }

    [Fact]
    public void SkillSelectShowsThreeCardsRerollAndClickPickLeadsToBattleStart()
    {
        Menu();
        Assert.False(Shown(0));
        EnterSkillSelect();
        // The first three skills are kept for comparison after the reroll and after the pick.
        var shown = Enumerable.Range(0, 3).Select(CardSkill).ToList();
        // Three distinct values means no skill was drawn twice in one hand.
        Assert.Equal(3, shown.Distinct().Count());
        Assert.Contains("SE SE/AddBreakFirst", log.ToString());
        for (int i = 0; i < 3; i++) // the templates are filled in: [name], [value], [value*N], [tier]
        {
            var text = Find<TextMeshProUGUI>($"SkillCard{i}Description").text;
            Assert.StartsWith(CardName(i) + ":", text);
            // A leftover '[' would mean a placeholder that was never substituted.
            Assert.DoesNotContain("[", text);
        }

        Program.Click("SkillCard0Reroll");
        Frames(40);
        var rerolled = CardSkill(0);
        // The rerolled skill must be new, so it may be neither card 0's old skill nor either of
        // the other two shown skills.
        Assert.DoesNotContain(rerolled, shown);
        Assert.False(Find<Button>("SkillCard0Reroll").interactable); // one reroll per card
        // Rerolling card 0 must leave the other cards untouched.
        Assert.Equal(shown[1], CardSkill(1));

        Program.Click("SkillCard1Select");
        Frames(1);
        Assert.True(Unlocks.IsSkillUnlocked(shown[1]));
        Assert.Equal(1, PM.UnLockSkillCount.Value);
        Assert.Contains("SE SE/AddBoosterCustam", log.ToString());
        // Right after the pick the state is still skillSelect; battleStart only comes after the
        // outro, which is checked 240 frames later.
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        // the selected flash: a ghost of the card from BulletEffectConecter's pool on the card canvas, growing and fading
        Frames(10);
        // The ghost is taken to be the only child of SkillCanvas besides SkillSelection, inactive
        // children included, so Single fails if any other child is present.
        var ghost = GameObject.Find("SkillCanvas").transform.Cast<Transform>().Single(t => t.name != "SkillSelection");
        Assert.True(ghost.localScale.x > 1f);
        // Halfway through, the ghost is still visible but already below 0.7 alpha.
        Assert.InRange(ghost.GetComponent<Image>().color.a, 0.01f, 0.69f);
        Frames(30);
        // The ghost is deactivated rather than destroyed, because the reference still works.
        Assert.False(ghost.gameObject.activeSelf);
        Frames(200);
        Assert.Equal(State.battleStart, PM.gameState.Value);
        Assert.Null(GameObject.Find("SkillSelection"));
        // The log is scanned line by line, so an exception from any of these components during the
        // teardown fails the test.
        Assert.DoesNotContain(log.ToString().Split('\n'), l => l.Contains("Exception") &&
            (l.Contains("SkillSelection") || l.Contains("ChoiceUIPanel") || l.Contains("SizeUpFadeTrail")));
    }

    [Fact]
    public void PadMovesAlongTheCardsAndSubmitPicksTheSelectedOne()
    {
        Menu();
        EnterSkillSelect();
        var second = CardSkill(1);
        Press("<Gamepad>/dpad/right"); // connects the pad: GamePad scheme, GamepadFocusManager focuses the first card
        Release("<Gamepad>/dpad/right", 2);
        Assert.Equal("SkillCard0Select", Selected);
        Press("<Gamepad>/dpad/right");
        Release("<Gamepad>/dpad/right");
        Assert.Equal("SkillCard1Select", Selected);
        Press("<Gamepad>/buttonSouth");
        Release("<Gamepad>/buttonSouth");
        Assert.True(Unlocks.IsSkillUnlocked(second));
        Assert.Equal(1, PM.UnLockSkillCount.Value);
        // After submit the selection is cleared, so a second press cannot pick again.
        Assert.Null(Selected);
        Frames(200);
        Assert.Equal(State.battleStart, PM.gameState.Value);
    }

    [Fact]
    public void APickDisablesTheCardsUntilTheNextSkillSelect()
    {
        Menu();
        EnterSkillSelect();
        var second = CardSkill(1);
        var third = CardName(2);
        Program.Click("SkillCard0Select");
        Frames(5);
        Program.Click("SkillCard1Select");                   // during the outro: another card, a reroll, the same card
        Program.Click("SkillCard2Reroll");
        Program.Click("SkillCard0Select");
        Frames(40);
        // Only the first click counts: one unlock, the second card stays locked, and the third
        // card's reroll was ignored.
        Assert.Equal(1, PM.UnLockSkillCount.Value);
        Assert.False(Unlocks.IsSkillUnlocked(second));
        Assert.Equal(third, CardName(2));
        Frames(200);
        Assert.Equal(State.battleStart, PM.gameState.Value);
        // Passing through battleEnd and back into skillSelect must make the cards clickable again.
        PM.gameState.Value = State.battleEnd;
        Frames(2);
        EnterSkillSelect();
        Assert.True(Find<Button>("SkillCard0Select").interactable);
    }

    [Fact]
    public void ASecondUnlockManagerLeavesTheFirstInCharge()
    {
        Menu();
        var first = Unlocks;
        new GameObject("ItemUnlockManager2").AddComponent<ItemUnlockManager>();
        Frames(1);
        // Assert.Single returns the only remaining instance, and Same checks that it is the
        // original, so the newcomer removed itself within one frame.
        Assert.Same(first, Assert.Single(Object.FindObjectsOfType<ItemUnlockManager>()));
    }

    [Fact]
    public void OnlyLockedSkillsAreDrawnAndRerollNeedsAFreeOne()
    {
        Menu();
        var left = new[] { SkillType.ShieldBreak, SkillType.PlayerSizeUp };
        foreach (var s in Skills.Where(s => !left.Contains(s.skillType))) Unlocks.Unlock(s.skillType);
        // Unlocking all skills but two gives 7, so this test expects a database of nine skills.
        Assert.Equal(7, PM.UnLockSkillCount.Value);
        EnterSkillSelect();
        Assert.True(Shown(0) && Shown(1));
        // With only two locked skills, the third card is not shown at all.
        Assert.False(Shown(2));
        // Both sides are sorted, so the order the cards were drawn in does not matter.
        Assert.Equal(left.OrderBy(t => t), new[] { CardSkill(0), CardSkill(1) }.OrderBy(t => t));
        Assert.False(Find<Button>("SkillCard0Reroll").interactable); // nothing left to swap in
        Program.Click("SkillCard0Reroll");
        Frames(40);
        // A click on the disabled reroll changes nothing; the card still shows one of the two
        // locked skills.
        Assert.Contains(CardSkill(0), left);
    }

    [Fact]
    public void CardsIgnoreClicksUntilTheyHaveSlidIn()
    {
        Menu();
        PM.gameState.Value = State.skillSelect;
        // After 5 frames instead of 70, the cards exist but are still sliding in.
        Frames(5);
        Assert.True(Shown(0));
        Program.Click("SkillCard0Select");
        Frames(70);
        // The early click is dropped, not queued: after the full slide-in nothing has been picked.
        Assert.Equal(0, PM.UnLockSkillCount.Value);
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        Assert.True(Find<Button>("SkillCard0Select").interactable);
    }

    [Fact]
    public void LowerTiersAreDrawnMoreOften()
    {
        Menu();
        var seen = Skills.ToDictionary(s => s.skillType, s => 0);
        // 150 rounds of three cards give 450 draws, enough for the tier ordering to hold with high
        // probability.
        for (int n = 0; n < 150; n++)
        {
            PM.gameState.Value = State.battleEnd;   // the round before: the cards leave, then are drawn anew
            Frames(2);
            PM.gameState.Value = State.skillSelect;
            Frames(3);
            for (int i = 0; i < 3; i++) seen[CardSkill(i)]++;
        }
        // Averaging per skill inside a tier keeps tiers with different numbers of skills
        // comparable.
        double PerSkill(int tier) => Skills.Where(s => s.skillTier == tier).Average(s => seen[s.skillType]);
        // The messages print both averages, so a rare random failure shows how close the tiers
        // were.
        Assert.True(PerSkill(0) > PerSkill(1), $"{PerSkill(0)} {PerSkill(1)}");
        Assert.True(PerSkill(1) > PerSkill(2), $"{PerSkill(1)} {PerSkill(2)}");
    }

    [Fact]
    public void SizeSkillsScaleThePlayerAndLockAllUndoesThem()
    {
        Menu();
        var player = GameObject.Find("Player").transform;
        var start = player.localScale;
        Unlocks.Unlock(SkillType.PlayerSizeUp); // what SkillSelectionManager does on a pick in skillSelect
        Frames(1);
        Assert.Equal(start, player.localScale); // the controller is off until battleStart
        PM.gameState.Value = State.battleStart;
        Frames(2);
        // The size-up skill scales the player by 1.5 and raises baseAttack from 100 to 150.
        Assert.Equal(start * 1.5f, player.localScale);
        Assert.Equal(150, PM.baseAttack.Value);
        Unlocks.Unlock(SkillType.PlayerSizeDown);
        Frames(1);
        // Size-down multiplies on top of the current scale: 1.5 × 0.75 = 1.125 times the starting
        // scale.
        Assert.Equal(start * 1.5f * 0.75f, player.localScale);

        Unlocks.LockAllSkills(); // the restart
        Frames(1);
        Assert.Equal(start, player.localScale);
        // Locking all skills restores both the scale and the 100 base attack, and resets the
        // unlock count.
        Assert.Equal(100, PM.baseAttack.Value);
        Assert.Equal(0, PM.UnLockSkillCount.Value);
        Assert.False(Unlocks.IsSkillUnlocked(SkillType.PlayerSizeUp));
    }
}
