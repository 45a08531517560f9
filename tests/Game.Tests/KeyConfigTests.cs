/*
 * Drives the options panel's rebind session with simulated keys and pad buttons, then reads the
 * panel texts, the EventSystem and the dictionaries saved through ES3 under "MoveBindings" and
 * "InputBindings". A keyboard session asks six steps in order: Move Up, Left, Down and Right, then
 * Fire and Parry. Escape skips a step and keeps its binding. When a gamepad is present, a session
 * asks only Fire and Parry and writes the "_Gamepad" entries, and Start ends it. A second
 * Engine.Boot within one test runs under the save directory Play set, so the bindings just saved
 * are read back.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

public class KeyConfigTests : Play
{
    /// <summary>A text of the options panel, shown or not.</summary>
    static string Text(string name) => Object.FindObjectsOfType<TextMeshProUGUI>(true).Single(t => t.name == name).text;
    static GameAction GA => GameAction.Instance;

    /// <summary>
    /// Presses for one frame, then runs five frames after the release before the next key arrives.
    /// </summary>
    static void Tap(string path) { Press(path); Release(path, 5); }

    /// <summary>Menu up, options panel open, rebind session started.</summary>
    static void StartRebinding()
    {
        // 225 frames let the title intro finish before the config button is clicked, and 40 more
        // let the panel open.
        Frames(225);
        Program.Click("ConfigButton");
        Frames(40);
        Program.Click("RebindButton");
        Frames(1);
    }

    [Fact]
    public void RebindingIsSavedAndAnsweredAtTheNextStart()
    {
        StartRebinding();
        Assert.Equal("移動（Up）のキーを入力してください", Text("KeyInstructionText"));
        var events = Object.FindObjectOfType<EventSystem>();
        // Taps i, j, k and l fill Up, Left, Down and Right in that order, which is why j is saved
        // under "Left" and k under "Down".
        foreach (var key in new[] { "i", "j", "k", "l" }) Tap("<Keyboard>/" + key);
        Assert.Equal("攻撃ボタンのキーを入力してください", Text("KeyInstructionText"));
        Assert.False(events.enabled);                                   // UI input stays off from Move to Fire
        Tap("<Keyboard>/q");
        Assert.False(events.enabled);                                   // and to Parry
        Tap("<Keyboard>/e");
        Assert.True(events.enabled);
        Assert.Equal("設定画面", Text("KeyInstructionText"));
        Assert.Equal("Q", Text("FireKeyText"));
        Assert.Equal("E", Text("ParryKeyText"));
        var move = ES3.Load<Dictionary<string, string>>("MoveBindings");
        Assert.Equal("<Keyboard>/j", move["Left"]);
        Assert.Equal("<Keyboard>/k", move["Down"]);
        Assert.Equal("<Keyboard>/q", ES3.Load<Dictionary<string, string>>("InputBindings")["Fire"]);

        // GAME_SAVE_DIR still points at this test's directory, so this start loads the
        // dictionaries just written.
        Engine.Boot(Scene.Build);                                       // the next start
        Frames(2);
        Assert.Equal("I:↑ / K:↓ / J:← / L:→", Text("MoveKeyText"));     // KeyBindingDisplay2: up, down, left, right
        Press("<Keyboard>/j");
        Assert.Equal(new Vector2(-1, 0), GA._moveAction.ReadValue<Vector2>());
        Release("<Keyboard>/j");
        Press("<Keyboard>/a");
        // Pressed after j is released: the default A binding was replaced rather than kept beside
        // the new key.
        Assert.Equal(Vector2.zero, GA._moveAction.ReadValue<Vector2>()); // the old key no longer moves
        Press("<Keyboard>/q");
        Assert.True(GA._fireAction.IsPressed());
        // The left mouse button is held while q is released, and Fire still reads as not pressed,
        // so the mouse no longer drives Fire.
        Press("<Mouse>/leftButton");
        Release("<Keyboard>/q");
        Assert.False(GA._fireAction.IsPressed());
        Assert.Equal("E", PM.parryButtonText);
    }

    [Fact]
    public void EscapeSkipsAStepAndPadSessionsRebindOnlyFireAndParry()
    {
        StartRebinding();
        Tap("<Keyboard>/escape");                                       // Up keeps W
        Assert.Equal("移動（Left）のキーを入力してください", Text("KeyInstructionText"));
        foreach (var key in new[] { "j", "k", "l" }) Tap("<Keyboard>/" + key);
        Tap("<Keyboard>/escape");                                       // Fire keeps the left button
        Tap("<Keyboard>/escape");                                       // Parry keeps the right button
        Assert.Equal("設定画面", Text("KeyInstructionText"));
        Assert.Equal("<Keyboard>/w", ES3.Load<Dictionary<string, string>>("MoveBindings")["Up"]);
        Assert.Equal("左クリック", Text("FireKeyText"));

        // With a gamepad added, the next Rebind click opens a pad session that starts straight at
        // the Fire step.
        InputSystem.AddDevice<Gamepad>();
        Frames(3);
        Program.Click("RebindButton");
        Frames(1);
        Assert.Equal("攻撃ボタンのキーを入力してください", Text("KeyInstructionText"));
        Tap("<Keyboard>/x");                                            // keys are not taken on a pad session
        Tap("<Gamepad>/buttonNorth");
        Tap("<Gamepad>/start");                                         // Start cancels: Parry unchanged
        Assert.Equal("設定画面", Text("KeyInstructionText"));
        var saved = ES3.Load<Dictionary<string, string>>("InputBindings");
        Assert.Equal("<Gamepad>/buttonNorth", saved["Fire_Gamepad"]);
        Assert.Equal("<Gamepad>/rightShoulder", saved["Parry_Gamepad"]);
        // The keyboard Fire entry is left alone, because a pad session writes only the _Gamepad
        // keys.
        Assert.Equal("<Mouse>/leftButton", saved["Fire"]);
    }

    [Fact]
    public void PadsFirstPressOnTheClickedRebindButtonStartsAPadSession()
    {
        StartRebinding();                                               // clicked with the mouse: a keyboard session
        // Six escapes, one for each step of a keyboard session.
        for (int i = 0; i < 6; i++) Tap("<Keyboard>/escape");           // every step skipped
        Assert.Equal("設定画面", Text("KeyInstructionText"));
        Tap("<Gamepad>/buttonSouth");                                   // the pad's first press submits REBIND, still selected
        Assert.Equal("攻撃ボタンのキーを入力してください", Text("KeyInstructionText"));
        Assert.DoesNotContain("Exception", log.ToString());             // the focus restore waits for the EventSystem
    }

    [Fact]
    public void DisplaysShowBindingsAndFollowThePad()
    {
        Frames(2);
        Assert.Equal("W:↑ / S:↓ / A:← / D:→", Text("MoveKeyText"));    // slip (a) mended
        Assert.Equal("左クリック", Text("FireKeyText"));
        Assert.Equal("右クリックで画面を閉じる", Text("ScoreParryText"));
        Assert.Equal("Move: ↑ / ← / ↓ / →", Text("KeyGuideMoveText"));  // the older display
        Assert.Equal("Fire: 左クリック", Text("KeyGuideFireText"));

        // Adding a pad switches PlayerInput to the "GamePad" scheme within two frames, and every
        // display follows it, including the parry text kept on PlayerManager. Removing the pad
        // returns everything to "Keyboard&Mouse".
        var pad = InputSystem.AddDevice<Gamepad>();
        Frames(2);
        Assert.Equal("GamePad", GA.playerInput.currentControlScheme);
        Assert.Equal("左スティック / 十字キー", Text("MoveKeyText"));
        Assert.Equal("ボタン1", Text("FireKeyText"));
        Assert.Equal("右ショルダー", PM.parryButtonText);
        Assert.Equal("Fire: Aボタン", Text("KeyGuideFireText"));
        Press("<Gamepad>/buttonSouth");
        Assert.True(GA._fireAction.IsPressed());
        Release("<Gamepad>/buttonSouth");

        InputSystem.RemoveDevice(pad);
        Frames(2);
        Assert.Equal("Keyboard&Mouse", GA.playerInput.currentControlScheme);
        Assert.Equal("右クリック", Text("ParryKeyText"));
        Assert.Equal("Parry: 右クリック", Text("KeyGuideParryText"));
    }
}
