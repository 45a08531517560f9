/*
 * Walks a round's flow: the READY or round banner at battleStart, the hand-over to battle, the
 * boss going down into the skill pick and round 2, the battle clock and its gauge, pause and
 * resume, and the game-over and clear results with their hold-to-confirm gauges. Most tests force
 * values on PlayerManager and EnemyManager, step frames, then read the UI by object name.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;

public class RoundTests : Play
{
    /// <summary>
    /// GameObject.Find returns only active objects, so this throws on a hidden text instead of
    /// reading an empty one.
    /// </summary>
    static string Text(string name) => Find<TMP_Text>(name).text;
    /// <summary>
    /// The gauge's fill is read from its material's "_Slider" float, not from an Image fill amount.
    /// </summary>
    static float Gauge => Find<Image>("LimitTimerGauge").material.GetFloat("_Slider");

    [Fact]
    public void BattleStartShowsReadyThenGoThenTheBattleStarts()
    {
        Menu();
        PM.gameState.Value = State.battleStart;
        // READY shows at 60 frames and GO at 110. By 150 the banner has closed and battle has
        // begun.
        Frames(60);
        Assert.Equal("R E A D Y", Text("ReadyText"));
        Assert.Contains("SE SE/addRaedyCustam1", log.ToString());
        Assert.True(Find<GameStarter>("ReadyFrame").enabled);
        Frames(50);
        Assert.Equal("GO", Text("ReadyText"));
        Assert.Equal(State.battleStart, PM.gameState.Value);
        Frames(40);
        Assert.Equal(State.battle, PM.gameState.Value);       // the frame closed and its GameStarter handed over
        Assert.Null(GameObject.Find("ReadyFrame"));
        Assert.Null(GameObject.Find("ReadyText"));
        Assert.Equal(1f, PM.gameSpeed);
    }

    [Fact]
    public void LaterRoundsShowTheirNumberAndTheLastOneFinalRound()
    {
        Menu();                                               // normal: 3 rounds
        // One boss is already down, so the banner counts this as round takeDownCount + 1, here 2.
        PM.takeDownCount.Value = 1;
        PM.gameState.Value = State.battleStart;
        Frames(1);
        Assert.Equal("R O U N D 2", Text("ReadyText"));
        Frames(70);
        Assert.Equal("R O U N D 2", Text("ReadyText"));      // READY is only for the first round

        Engine.Boot(Scene.Build);                             // a new scene (one battleStart each)
        Menu();
        // Two of three bosses are down, so this is the last round, and its banner adds the boss's
        // max HP at half size.
        PM.takeDownCount.Value = 2;
        PM.gameState.Value = State.battleStart;
        Frames(1);
        Assert.Equal("FINALROUND\n<size=50%>" + EM.bossMaxHP.Value + "</size>", Text("ReadyText"));
    }

    [Fact]
    public void BossDownEndsTheRoundThenAPickLeadsToRoundTwo()
    {
        Battle();
        EM.stan.Value = true;                                 // stunned: a shot takes the boss HP
        // Raised so that the single shot placed just under the boss is enough to end the round.
        PM.baseAttack.Value = 100 * 1000;
        BulletManager.Instance.NormalBullet((Vector2)EM.boss.transform.position + Vector2.down * 0.3f, 90);
        // 600 frames is only an upper bound: the loop stops once skillSelect is reached, and the
        // assert below fails if it never is.
        for (int i = 0; i < 600 && PM.gameState.Value != State.skillSelect; i++) Frames(1); // battleEnd: the ship and the boss fly off
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        Frames(70);                                           // the cards slide in
        Program.Click("SkillCard0Select");
        for (int i = 0; i < 600 && PM.gameState.Value != State.battleStart; i++) Frames(1);
        Frames(1);
        Assert.Equal("R O U N D 2", Text("ReadyText"));
        Ready();
        Assert.Equal(State.battle, PM.gameState.Value);
        Assert.Equal(1f, PM.gameSpeed);                       // battleEnd stopped the game
    }

    [Fact]
    public void InBattleTheClockRunsTheGaugeFollowsTheLimitAndZeroIsGameOver()
    {
        Battle();
        // For example, with limitTimer at a quarter of maxLimitTimer the gauge reads 0.25, as
        // checked further down.
        Assert.Equal(PM.limitTimer.Value / PM.maxLimitTimer.Value, Gauge, 3); // filled to limitTimer / maxLimitTimer
        float t = PM.gameTime.Value, limit = PM.limitTimer.Value;
        // 60 frames add one second to gameTime and take one second off limitTimer.
        Frames(60);
        Assert.Equal(t + 1f, PM.gameTime.Value, 2);
        Assert.Equal(limit - 1f, PM.limitTimer.Value, 2);     // the player's limit timer counts down
        Assert.Equal(PM.limitTimer.Value / PM.maxLimitTimer.Value, Gauge, 3);
        PM.limitTimer.Value = PM.maxLimitTimer.Value / 4;
        Frames(1);
        Assert.Equal(0.25f, Gauge, 2);
        // At zero, gameOver is set on the next frame and the state reaches result within five
        // more.
        PM.limitTimer.Value = 0;
        Frames(1);
        Assert.True(PM.gameOver.Value);
        Frames(5);
        Assert.Equal(State.result, PM.gameState.Value);
    }

    [Fact]
    public void PauseStopsTheBattleAndHoldingRightResumes()
    {
        Battle();
        Press("<Keyboard>/escape", 2);
        Release("<Keyboard>/escape");
        Assert.True(PM.GamePause);
        Assert.Equal(0f, PM.gameSpeed);
        float t = PM.gameTime.Value;
        // With gameSpeed at 0, gameTime must not move across these 60 frames.
        Frames(60);
        Assert.Equal(t, PM.gameTime.Value);
        Assert.Equal(1f, Find<CanvasGroup>("PausePanel").alpha);
        Assert.Equal(75f, ((RectTransform)GameObject.Find("PausePanel").transform).anchoredPosition.y);
        Assert.False(Find<Image>("ResumeGrayOut").enabled);
        // Resuming needs d held. After 30 frames the game is still paused, and after 65 it has
        // resumed, so the hold takes about a second.
        Press("<Keyboard>/d", 30);
        Assert.True(PM.GamePause);                            // half full
        Frames(35);
        Assert.False(PM.GamePause);
        Assert.Equal(1f, PM.gameSpeed);
        Assert.Equal(0f, Find<CanvasGroup>("PausePanel").alpha);
        // Released over 60 unpaused frames, so gameTime must have moved by more than 0.9.
        Release("<Keyboard>/d", 60);
        Assert.True(PM.gameTime.Value > t + 0.9f);

        PM.gameState.Value = State.skillSelect;               // Pause only acts in battle
        Press("<Keyboard>/escape", 2);
        Assert.False(PM.GamePause);
    }

    [Fact]
    public void UnpausingWhileThePanelFadesInHidesIt()
    {
        Battle();
        Press("<Keyboard>/escape", 2);
        Release("<Keyboard>/escape", 20);                     // the panel fades in over 1 s
        PM.GamePause = false;                                 // what the resume gauge sets (GameRestertButton)
        Frames(60);
        Assert.Equal(0f, Find<CanvasGroup>("PausePanel").alpha);
        // Hidden means alpha 0 and the panel lowered to y -140, against y 75 when it is fully
        // shown.
        Assert.Equal(-140f, ((RectTransform)GameObject.Find("PausePanel").transform).anchoredPosition.y);
    }

    [Fact]
    public void GameOverResultCountsUpAndItsGaugesOpenConfigOrReturnToTitle()
    {
        Battle();
        // Half the boss's HP is left, so the result reads 50.00%.
        EM.bossHP.Value = EM.bossMaxHP.Value / 2;
        PM.missCount.Value = 3;
        PM.limitTimer.Value = 0;
        // limitTimer 0 ends the round as game over, and 70 frames bring up the result backdrop.
        Frames(70);
        Assert.Equal(State.result, PM.gameState.Value);
        Assert.Equal(1f, Find<CanvasGroup>("ResultBG").alpha);
        Frames(200);                                          // each entry: header, then its count-up
        Assert.Equal("GAME OVER", Text("ResultHeader"));
        Assert.Equal("ボス残りHP\n残り50.00%", Text("ResultTime"));
        Assert.Equal("ミス\n3回", Text("ResultHighSuccess"));

        // Holding W for 65 frames fills the config gauge, and holding S for 62 frames fills the
        // title gauge below.
        Press("<Keyboard>/w", 65);
        Assert.True(PM.gameConfig.Value);
        Release("<Keyboard>/w");
        PM.gameConfig.Value = false;
        Press("<Keyboard>/s", 62);                            // full: the screen fades and the BGM fades out over 1 s,
        Assert.Equal(1f, Find<Image>("TitleGauge").fillAmount);
        Frames(55);
        Assert.True(Find<Image>("ScreenFade").color.a > 0.9f);
        Assert.Equal(State.result, PM.gameState.Value);
        Frames(10);                                           // then the scene is loaded again
        // The reloaded scene starts at title with the fade cleared.
        Assert.Equal(State.title, PM.gameState.Value);
        Assert.Equal(0f, Find<Image>("ScreenFade").color.a);
    }

    [Fact]
    public void ClearResultCountsUpAndHoldingLeftRestartsAtTheSkillPickWithSkillsLocked()
    {
        Battle();
        ItemUnlockManager.Instance.Unlock(SkillType.PlayerSizeUp);
        PM.gameTime.Value = 42f;
        PM.SuccesseshighScore.Value = 7;
        // Setting takeDownCount to gameMaxTake ends the run as a clear on the next frame.
        PM.takeDownCount.Value = PM.gameMaxTake.Value;        // the last boss down
        Frames(1);
        Assert.Equal(State.result, PM.gameState.Value);
        Frames(260);
        Assert.Equal("CLEAR", Text("ResultHeader"));
        Assert.Equal("クリアタイム\n42.0秒", Text("ResultTime"));
        Assert.Equal("最大連続パリイ\n7回", Text("ResultHighSuccess"));

        Press("<Keyboard>/a", 30);
        // The restart gauge must be empty again within 30 frames of letting go.
        Release("<Keyboard>/a", 30);                          // let go early: the gauge drains
        Assert.Equal(0f, Find<Image>("RestartGauge").fillAmount);
        Press("<Keyboard>/a", 62);
        // A full gauge restarts at skillSelect rather than title. GameReset re-locks the skill
        // unlocked above and zeroes the skill count and gameTime.
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        Assert.False(ItemUnlockManager.Instance.IsSkillUnlocked(SkillType.PlayerSizeUp));
        Assert.Equal((0, 0f), (PM.UnLockSkillCount.Value, PM.gameTime.Value)); // GameReset: a new run
        Frames(30);
        Assert.Equal(0f, Find<CanvasGroup>("ResultBG").alpha);
        Assert.NotNull(GameObject.Find("SkillSelection"));
    }
}
