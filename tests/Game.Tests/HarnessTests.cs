/*
 * Runs group J's scripts in the harness scene. Play's constructor boots the normal scene, then
 * this constructor boots Harness.Build in its place. Each test steps frames and reads what the
 * scripts produce: enemy bullets, the ball's joints and drag, the axe's position and the game
 * state.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using State = PlayerManager.GameState;

/// <summary>The harness scene (play/Harness.cs, `harness` after the run file): group J's scripts.</summary>
public class HarnessTests : Play
{
    public HarnessTests()
    {
        // This is set after the normal scene boots but before the harness boots. So the 1280×800
        // windowed check in GameStartSetsTheWindowAndFireLeavesStartSelecter shows that the
        // harness boot itself sets the window.
        Screen.SetResolution(640, 480, true);
        Engine.Boot(Harness.Build);
    }

    /// <summary>
    /// Counts only active EnemyBullet objects, since FindObjectsOfType skips inactive ones.
    /// </summary>
    static int Shots() => Object.FindObjectsOfType<EnemyBullet>().Length;

    [Fact]
    public void DanmakuTestFiresItsPackOnItsTimer()
    {
        Frames(30);
        Assert.Equal(0, Shots());                 // first volley after rotDuration × 1.1
        Frames(5);
        int volley = Shots();
        Assert.Equal(3, volley);                  // shotCount 3 (normal), from one timer: the second replaces the first
        var first = Object.FindObjectsOfType<EnemyBullet>().First();
        var at = first.transform.position;
        Frames(5);
        Assert.NotEqual(at, first.transform.position);
        Frames(120);
        // These are the lines the scripts wrote to the console, which Play captures in log.
        Assert.Equal(3, log.ToString().Split('\n').Count(l => l.EndsWith("] cb"))); // shotRepeat volleys
        Assert.Equal(4f, EM.enemyShotSpeed);      // its speed, written into EM
    }

    [Fact]
    public void BrakeBallSwapsJointsOnBrakeAndLowersDragOnMove()
    {
        var wheel = Object.FindObjectOfType<WheelJoint2D>();
        var spring = Object.FindObjectOfType<SpringJoint2D>();
        var ball = GameObject.Find("Ball").GetComponent<Rigidbody2D>();
        // 60 frames make one second here, so a drag of 2 means it started at 1.
        Frames(60);
        Assert.True(wheel.enabled);
        Assert.False(spring.enabled);
        Assert.Equal(2f, ball.drag, 1);           // rises by 1/s without Move
        Press("<Keyboard>/space", 2);
        Assert.False(wheel.enabled);
        Assert.True(spring.enabled);
        Release("<Keyboard>/space", 2);
        Assert.True(wheel.enabled);
        // Held for 30 frames, half a second: in that time the drag has to fall from about 2 to
        // below 1.2 while Move is held.
        Press("<Keyboard>/d", 30);
        Assert.True(ball.drag < 1.2f, $"{ball.drag}");
        Frames(120);
        // The d key is never released, so after two more seconds the drag sits at its floor.
        Assert.Equal(0f, ball.drag);              // clamped at 0
    }

    [Fact]
    public void AxeSingleFollowsItsCurveAndStaysAtTheTarget()
    {
        var axe = GameObject.Find("AxeSingle").transform;
        // At 300 frames, 5 s in, the axe passes (0, 1). By frame 700 it must sit exactly on (4,
        // -2).
        Frames(300);
        Assert.Equal(0f, axe.position.x, 2);      // halfway: the curve's apex between hitPos and target
        Assert.Equal(1f, axe.position.y, 2);
        Frames(400);
        Assert.Equal(new Vector3(4, -2, 0), axe.position);
    }

    [Fact]
    public void GameStartSetsTheWindowAndFireLeavesStartSelecter()
    {
        Assert.Equal((1280, 800, false), (Screen.width, Screen.height, Screen.fullScreen));
        Frames(2);
        PM.gameState.Value = State.battle;
        Press("<Mouse>/leftButton", 2);
        Release("<Mouse>/leftButton", 2);
        Assert.Equal(State.battle, PM.gameState.Value);
        PM.gameState.Value = State.startSelecter;
        Press("<Gamepad>/buttonSouth", 2);
        Assert.Equal(State.startAnimation, PM.gameState.Value);
    }
}
