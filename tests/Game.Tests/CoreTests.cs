/*
 * Game-level tests that set values on the PlayerManager (PM) and EM objects, step frames with
 * Frames, then check state, the log and saved files. Each test advances at least one frame before
 * asserting, because the game reacts to value changes only while frames run. Together they cover
 * run files, difficulty and round ends, saved results, restarts and the focus slider.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;

public class CoreTests : Play
{
    [Fact]
    public void RunFileDrivesFramesDumpsAndQuits()
    {
        // Frame 3 dumps, frame 5 quits, so the frame-9 dump never happens and the frame count
        // stops at 5.
        var run = Program.Parse(new[] { "# comment", "3 dump", "5 quit", "9 dump" });
        Program.Run(run);
        Assert.Equal(5, Engine.frameCount);
        Assert.Contains("--- frame 3 ---", log.ToString());
        Assert.Contains("PlayerManager (", log.ToString());
        Assert.DoesNotContain("--- frame 9 ---", log.ToString());
    }

    [Fact]
    public void GameLevelAppliesItsValuesAndRoundsEndInResult()
    {
        Frames(2);
        // The new level's values show up only after the next frame, so each change is followed by
        // Frames(1).
        PM.gameLevel.Value = PlayerManager.Gamelevel.hard;
        Frames(1);
        Assert.Equal(200f, PM.limitTimer.Value);
        PM.gameLevel.Value = PlayerManager.Gamelevel.normal;
        Frames(1);
        Assert.Equal(130f, PM.limitTimer.Value);
        Assert.Equal(800, EM.bossMaxHP.Value);
        Assert.Equal(3, PM.gameMaxTake.Value);

        PM.gameState.Value = State.battle;
        Frames(1);
        PM.takeDownCount.Value = 1;
        Frames(1);
        Assert.Equal(State.battleEnd, PM.gameState.Value);
        Assert.True(EM.bossMaxHP.Value > 800); // NextState scaled the next round

        PM.gameState.Value = State.battle;
        Frames(1);
        // A take-down count equal to gameMaxTake (3 on normal) ends in result instead of
        // battleEnd.
        PM.takeDownCount.Value = 3;
        Frames(1);
        Assert.Equal(State.result, PM.gameState.Value);
    }

    [Fact]
    public void ResultIsSavedUnderTheDifficultyAndKeptAcrossStarts()
    {
        Frames(2);
        // Twelve results with times 0 to 11 are saved; only ten remain and the last has time 11.
        for (int i = 0; i < 12; i++)
        {
            PM.gameState.Value = State.battleStart;
            Frames(1);
            PM.gameTime.Value = i;
            PM.gameState.Value = State.result;
            Frames(1);
        }
        // Booting again shows the saved list outlives a fresh start.
        Engine.Boot(Scene.Build);
        var runs = ES3.Load<List<string>>("normal");
        Assert.Equal(10, runs.Count);
        Assert.Equal(11f, JsonUtility.FromJson<UserData>(runs.Last()).time);
        Assert.True(File.Exists(Path.Combine(saveDir, "SaveFile.es3")));
    }

    [Fact]
    public void RestartResetsTheRunAndBattleStartTheRoundFlags()
    {
        Frames(2);
        PM.AttackBoostCount.Value = 50;
        PM.optionBulletCount.Value = 7;
        PM.lockOn.Value = true;
        PM.gameRestart.Value = true;
        PM.gameState.Value = State.skillSelect;
        // With gameRestart set, entering skillSelect resets the run's counters, and
        // optionBulletCount goes back to 2.
        Frames(1);
        Assert.Equal(0, PM.AttackBoostCount.Value);
        Assert.Equal(2, PM.optionBulletCount.Value);
        Assert.False(PM.lockOn.Value);

        PM.gameRestart.Value = false;
        PM.missGird.Value = true;
        PM.AttackBoostCount.Value = 50;
        PM.gameState.Value = State.battleStart;
        Frames(1);
        Assert.False(PM.missGird.Value);
        Assert.Equal(50, PM.AttackBoostCount.Value);
    }

    [Fact]
    public void FocusSliderSetsDepthOfField()
    {
        Frames(1);
        // No frame is stepped: the slider's value setter calls onValueChanged right away, so the
        // focus distance must update at once.
        Find<Slider>("FocusSlider").value = 3f;
        Object.FindObjectOfType<Volume>().profile.TryGet(out DepthOfField dof);
        Assert.Equal(3f, dof.focusDistance.value);
    }
}
