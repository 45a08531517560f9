/*
 * Plays the title flow from boot. It covers the intro timing, the menu fade-in, mouse, keyboard
 * and gamepad selection, the difficulty and monitor transitions into skillSelect, battle visuals,
 * the records and config panels, and quit. Time passes only through Frames, and the log stamps
 * sounds and music with the frame they started on, as in "[181]". Engine.Boot(Scene.Build)
 * restarts the program inside a test to check what survives a new start, such as saved runs and
 * volumes. Results are read from PM state, from named UI objects found by GameObject.Find, and
 * from the log.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using State = PlayerManager.GameState;

public class TitleTests : Play
{
    /// <summary>The intro ends (frame 181) and the menu buttons have faded in and are enabled.</summary>
    static void ToMenu() => Frames(225);

    /// <summary>
    /// There is no null-conditional here, so Selected.name throws when nothing is selected; the
    /// tests assert Null on Selected itself instead.
    /// </summary>
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    [Fact]
    public void IntroPlaysThenMenuFadesIn()
    {
        Frames(1);
        // The "[1]" prefix is the frame the sound started on.
        Assert.Contains("[1] SE SE/MusMus-JGL-023", log.ToString());
        Assert.Contains("[1] SE SE/JingleCut", log.ToString());
        Assert.Null(GameObject.Find("StartButton"));                  // hidden until the intro ends
        // After 180 frames the state is still title; it becomes startSelecter on frame 181.
        Frames(179);
        Assert.Equal(State.title, PM.gameState.Value);
        Frames(1);
        Assert.Equal(State.startSelecter, PM.gameState.Value);
        Assert.Contains("[181] BGM BGM/maou_bgm_cyber01", log.ToString());
        // The logo rests at anchored position (0, 200) when the menu appears.
        Assert.Equal(new Vector2(0, 200), ((RectTransform)Find<ZAnimation>("TitleLogo").transform).anchoredPosition);
        Assert.NotNull(GameObject.Find("TitleSubLogo"));
        Frames(2);
        // Two frames after the switch, the Button component is still disabled.
        Assert.False(Find<Button>("StartButton").enabled);             // still fading in: not clickable
        Frames(42);
        Assert.True(Find<Button>("QuitButton").enabled);
        // 44 frames after the switch, the buttons are enabled and fully opaque.
        Assert.Equal(1f, Find<Image>("QuitButton").color.a);
    }

    [Fact]
    public void KeysAndPadMoveTheSelectionWithSounds()
    {
        ToMenu();
        InputSystem.SetMousePosition(new Vector2(640 - 175, 400 - 250)); // over RECORDS
        Frames(2);
        Assert.Contains("SE SE/UI候補/Selecter3", log.ToString());   // hover sound
        // Hovering plays a sound but does not set the EventSystem selection.
        Assert.Null(Selected);
        Press("<Keyboard>/d"); Release("<Keyboard>/d");
        Assert.Equal("QuitButton", Selected.name);                     // the key selects what the mouse is over, then moves across
        Press("<Keyboard>/s"); Release("<Keyboard>/s");
        Assert.Equal("ConfigButton", Selected.name);                   // up/down wrap inside a column

        InputSystem.SetMousePosition(Vector2.zero);                    // the mouse moves: selection cleared
        Frames(2);
        Assert.Null(Selected);
        InputSystem.AddDevice<Gamepad>();
        Frames(3);
        // Connecting a pad switches the input scheme to "GamePad" within three frames.
        Assert.Equal("GamePad", Find<InputRebinding>("KeyConfig").CurrentScheme);
        Assert.Equal("StartButton", Selected.name);                    // pad focus: the first valid candidate
        Press("<Gamepad>/leftStick/down"); Release("<Gamepad>/leftStick/down");
        Assert.Equal("ScoreButton", Selected.name);
        // Splitting on "Submit" yields one more piece than there are occurrences, so exactly one
        // new submit raises the length by one.
        int submits = log.ToString().Split("Submit").Length;
        Press("<Gamepad>/buttonSouth"); Release("<Gamepad>/buttonSouth");
        // Submitting on RECORDS opens the records panel.
        Assert.True(PM.gameScore.Value);
        Assert.Equal(submits + 1, log.ToString().Split("Submit").Length);
    }

    [Fact]
    public void PadFocusesTheMenuWithNoMouseConnected()
    {
        ToMenu();
        // With no mouse, Mouse.current is null; the pad focus path must still work without
        // throwing.
        InputSystem.RemoveDevice(Mouse.current);
        Press("<Gamepad>/dpad/right"); Release("<Gamepad>/dpad/right", 2);
        Assert.Equal("StartButton", Selected.name);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void MenuNavigationIsBuiltWithAButtonOff()
    {
        ToMenu();
        Find<Button>("QuitButton").interactable = false;
        Find<UINavigationBuilder>("TitleMenu").Rebuild();              // three buttons: the second column is one button
        EventSystem.current.SetSelectedGameObject(GameObject.Find("StartButton"));
        Press("<Keyboard>/d"); Release("<Keyboard>/d");
        // With Quit off, right from Start goes to Config and then wraps back to Start.
        Assert.Equal("ConfigButton", Selected.name);
        Press("<Keyboard>/d"); Release("<Keyboard>/d");
        Assert.Equal("StartButton", Selected.name);
    }

    [Fact]
    public void OnceTheMonitorOpensTheMouseNoLongerClearsThePadSelection()
    {
        ToMenu();
        Program.Click("StartButton");
        Frames(60);
        // 60 frames let the difficulty panel open before Normal is clicked, and 200 let the
        // monitor finish opening.
        Program.Click("NormalButton");
        Frames(200);
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        Press("<Gamepad>/dpad/right"); Release("<Gamepad>/dpad/right", 2);
        Assert.Equal("SkillCard0Select", Selected.name);
        InputSystem.SetMousePosition(new Vector2(100, 100));
        Frames(2);
        // In skillSelect, moving the mouse no longer clears the pad selection.
        Assert.Equal("SkillCard0Select", Selected.name);
    }

    [Fact]
    public void StartDifficultyAndMonitorLeadToSkillSelect()
    {
        ToMenu();
        Program.Click("StartButton");
        // The state changes at the click; the 60-frame wait is only for the panels to swap.
        Assert.Equal(State.difSelecter, PM.gameState.Value);
        Frames(60);
        // GameObject.Find sees only active objects, so the menu buttons are hidden or gone while
        // the difficulty panel is open.
        Assert.Null(GameObject.Find("StartButton"));
        Program.Click("CloseButton");
        Assert.Equal(State.startSelecter, PM.gameState.Value);
        Frames(60);
        Program.Click("StartButton");
        Frames(60);
        Program.Click("HardButton");
        Assert.Equal(PlayerManager.Gamelevel.hard, PM.gameLevel.Value);
        Assert.Equal(State.monitarOpen, PM.gameState.Value);
        Frames(30);
        Assert.InRange(Find<Light2D>("BattleLight").intensity, 0.1f, 0.9f);  // lights cross-fade
        Frames(90);
        Assert.Equal(State.skillSelect, PM.gameState.Value);
        // With a precision of 2, the float is compared after rounding to two decimals.
        Assert.Equal(0f, Find<CanvasGroup>("TitleGroup").alpha, 2);
        Assert.Equal(1f, Find<Light2D>("BattleLight").intensity, 2);
        Assert.False(Find<Light2D>("TitleLight").enabled);
        Assert.Equal(1f, Find<CanvasGroup>("MonitarScoreCanvas").alpha, 2);
        Assert.Null(Scene.camera.targetTexture);                       // the lens is open: the camera draws to the screen
    }

    [Fact]
    public void BattleShowsBattleObjectsVignetteAndHud()
    {
        // GameObject.Find returns only active objects, so the field is found while still active
        // and switched off within two frames.
        var field = GameObject.Find("BattleField");
        Frames(2);
        Assert.False(field.activeSelf);
        // The profile's vignette is read again at each assert, so it reflects changes made during
        // the battle.
        Object.FindObjectOfType<Volume>().profile.TryGet(out Vignette vignette);
        PM.gameState.Value = State.battleStart;
        Frames(100);
        // The vignette ramps up to full intensity within 100 frames of battleStart.
        Assert.Equal(1f, vignette.intensity.value, 2);
        PM.damage.Value = 7;
        Ready();
        Assert.True(field.activeSelf);
        Assert.Equal("7", Find<TextMeshProUGUI>("HUDAttack").text);
        PM.gameState.Value = State.battleEnd;
        Frames(40);
        Assert.False(field.activeSelf);
        // Within 40 frames of battleEnd the field is off and the vignette is back at 0.
        Assert.Equal(0f, vignette.intensity.value, 2);
    }

    [Fact]
    public void RecordsPanelShowsSavedRunsCyclesAndCloses()
    {
        Frames(2);
        PM.gameState.Value = State.battleStart;
        Frames(1);
        PM.gameTime.Value = 75.5f;
        // A normal run ending at 75.5 seconds is saved when the state reaches result.
        PM.gameState.Value = State.result;
        Frames(1);
        Engine.Boot(Scene.Build);                                      // the next start
        ToMenu();
        Program.Click("ScoreButton");
        Frames(120);
        Assert.True(PM.gameScore.Value);
        Assert.Equal(0f, ((RectTransform)GameObject.Find("GameScorePanel").transform).anchoredPosition.x, 1);
        Assert.Equal("normal", Find<TextMeshProUGUI>("ScoreLevelText").text);
        // 75.5 seconds is shown as minutes:seconds:hundredths: 1 minute, 15 seconds and 50
        // hundredths.
        Assert.Equal("01:15:50", Find<TextMeshProUGUI>("ScoreBestTimeText").text);
        Press("<Keyboard>/d"); Release("<Keyboard>/d");
        Assert.Equal("hard", Find<TextMeshProUGUI>("ScoreLevelText").text);
        Assert.Equal("?", Find<TextMeshProUGUI>("ScoreRankMText").text); // no runs saved for hard
        Press("<Keyboard>/d"); Release("<Keyboard>/d"); Press("<Keyboard>/d"); Release("<Keyboard>/d");
        Assert.Equal("extra", Find<TextMeshProUGUI>("ScoreLevelText").text); // clamped at extra
        // The right mouse button acts as cancel, closing the panel with the Cancel sound.
        Press("<Mouse>/rightButton"); Release("<Mouse>/rightButton");
        Assert.False(PM.gameScore.Value);
        Assert.Contains("SE SE/UI候補/Cancel", log.ToString());
        Frames(30);
        Assert.Null(GameObject.Find("GameScorePanel"));
    }

    [Fact]
    public void ConfigPanelSlidesAndVolumesAreKeptAcrossStarts()
    {
        ToMenu();
        Program.Click("ConfigButton");
        Frames(40);
        Assert.True(PM.gameConfig.Value);
        Assert.Equal(0f, ((RectTransform)GameObject.Find("ConfigPanel").transform).anchoredPosition.x, 1);
        Assert.Equal(0.35f, Find<Slider>("BGMSlider").value, 3);       // default
        Find<Slider>("BGMSlider").value = 0.1f;
        Find<Slider>("SESlider").value = 0f;
        Frames(1);
        Scene.mixer.GetFloat("BGM", out var bgm);
        Scene.mixer.GetFloat("SE", out var se);
        // This matches 20·log10(value): a slider value of 0.1 gives -20 dB.
        Assert.Equal(-20f, bgm, 2);
        Assert.Equal(-80f, se, 2);                                     // silence is clamped at -80 dB
        Assert.Contains("SE SE/ThreeWay", log.ToString());             // SE preview
        Program.Click("ConfigCloseButton");
        Frames(30);
        Assert.False(PM.gameConfig.Value);
        Assert.Null(GameObject.Find("ConfigPanel"));

        // After a restart, both the mixer and the slider come back at the saved 0.1.
        Engine.Boot(Scene.Build);
        Scene.mixer.GetFloat("BGM", out bgm);
        Assert.Equal(-20f, bgm, 2);
        Assert.Equal(0.1f, Find<Slider>("BGMSlider").value, 3);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        ToMenu();
        Program.Click("QuitButton");
        // Quit only sets Engine.quitRequested, so the test process keeps running.
        Assert.True(Engine.quitRequested);
    }
}
