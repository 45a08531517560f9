// Issue 12: the second, small scene (`dotnet run --project play -- RUN.txt harness`) for the scripts of FILES.md group J
// that belong to no part of the game's scene: DanmakuTest, BrakeBall, AxeSingle, and GameStart (whose Fire in
// startSelecter would also fire on a mouse click or gamepad submit on the title menu and leave the game at the dead-end
// startAnimation, so it is kept out of the main scene). Built with Scene's building blocks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using static Scene;

public static class Harness
{
    public static void Build()
    {
        // Camera, PlayerManager (at startSelecter, where GameStart listens), GameAction with the game's actions, EnemyManager.
        var cam = New("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        var camera = Add<Camera>(cam, new { orthographic = true, orthographicSize = 5f });
        var pm = Add<PlayerManager>(New("PlayerManager"));
        pm.gameState.Value = PlayerManager.GameState.startSelecter;
        pm.playerPosition.Value = new Vector2(0, -3);
        var input = Add<PlayerInput>(New("GameAction"));
        input.actions = Actions();
        input.camera = camera;
        Add<GameAction>(input.gameObject, new { playerInput = input });
        Add<EnemyManager>(New("EnemyManager"), new { enemyCreateCount = 5, enemyShotWait = 0.5f, enemyShotSpeed = 5f, rotDuration = 0.5f });
        Add<ItemUnlockManager>(New("ItemUnlockManager")); // enemy shots are skill-reactive units

        Add<GameStart>(New("GameStart"));

        // Shots: BulletManager pools every prefab it names; the harness fires only enemy shots, so the player-shot
        // slots get one inert pooled placeholder.
        var playerShot = New("PlayerShotPlaceholder", null, false);
        var inert = Add<Unit>(playerShot);
        Add<BulletManager>(New("BulletManager"), new
        {
            normalBullet = inert, threeWaySPBullet = inert, hormingBullet = inert, EnemyZakoChaiser = inert,
            EnemyBullet = EnemyShot("EnemyShot", 0.12f), EnemyBulletLockOn = EnemyShot("EnemyShotLockOn", 0.12f),
            EnemyBulletMiddle = EnemyShot("EnemyShotMiddle", 0.25f), plusePos = new Vector2(0, 0.3f),
        });
        Add<EnemyBulletPuttern>(New("EnemyBulletPuttern"));

        // DanmakuTest at the top centre with two bullet packs (count picks the pack).
        var packs = new List<EnemyPackData>
        {
            Asset<EnemyPackData>("StraightPack", new
            {
                shotCount = new Vector2Int(3, 5), shotAngle = new Vector2Int(30, 60), shotRepeat = new Vector2Int(3, 4),
                enemyShotWait = new Vector2(0.5f, 0.3f), enemyShotSpeed = new Vector2(3, 6), bulletType = EnemyData.Bullet.straight,
            }),
            Asset<EnemyPackData>("RandomPack", new
            {
                shotCount = new Vector2Int(4, 8), shotAngle = new Vector2Int(360, 360), shotRepeat = new Vector2Int(2, 3),
                enemyShotWait = new Vector2(0.6f, 0.4f), enemyShotSpeed = new Vector2(2, 5), bulletType = EnemyData.Bullet.randam, middleSize = true,
            }),
        };
        var danmaku = New("DanmakuTest");
        danmaku.transform.position = new Vector3(0, 2.5f, 0);
        Add<DanmakuTest>(danmaku, new { enemyPackDatas = packs, count = 0, level = PlayerManager.Gamelevel.normal, speed = 4f });

        // BrakeBall: its own PlayerInput whose map has Brake and Move; the ball hangs on a wheel joint, a spring for braking.
        var ballInput = Add<PlayerInput>(New("BallInput"));
        ballInput.actions = BallActions();
        var ball = New("Ball");
        ball.transform.position = new Vector3(2, -1, 0);
        var body = Add<Rigidbody2D>(ball, new { drag = 1f });
        var anchor = New("BrakeBall");
        anchor.transform.position = new Vector3(0, -1, 0);
        Add<Rigidbody2D>(anchor, new { bodyType = RigidbodyType2D.Kinematic });
        var wheel = Add<WheelJoint2D>(anchor, new { connectedBody = body });
        var spring = Add<SpringJoint2D>(anchor, new { connectedBody = body, distance = 2f, frequency = 3f, enabled = false });
        Add<BrakeBall>(anchor, new { playerInput = ballInput, ballRig = body, wheel, spring });

        // AxeSingle: along the Bézier hitPos → center → target over 10 s.
        var axe = New("AxeSingle");
        Add<SpriteRenderer>(axe);
        Add<AxeSingle>(axe, new { hitPos = new Vector2(-4, -2), center = new Vector2(0, 4), target = new Vector2(4, -2), time = 0f });
    }

    /// <summary>An enemy shot prefab: pooled Unit, circle collider, spinning child sprite.</summary>
    static Unit EnemyShot(string name, float radius)
    {
        var go = New(name, null, false);
        var unit = Add<Unit>(go);
        var collider = Add<CircleCollider2D>(go, new { radius });
        var sprite = Add<SpriteRenderer>(New(name + "Sprite", go.transform));
        Add<EnemyBullet>(go, new { collider2d = collider, sprite, rotationSpeed = 360f });
        return unit;
    }

    /// <summary>BrakeBall's actions: map "Ball" with Brake (space, gamepad east) and Move (WASD, left stick).</summary>
    static InputActionAsset BallActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var map = asset.AddActionMap("Ball");
        var brake = map.AddAction("Brake");
        brake.AddBinding("<Keyboard>/space").WithGroup("Keyboard&Mouse");
        brake.AddBinding("<Gamepad>/buttonEast").WithGroup("GamePad");
        var move = map.AddAction("Move", InputActionType.Value);
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w", "Keyboard&Mouse").With("Left", "<Keyboard>/a", "Keyboard&Mouse")
            .With("Down", "<Keyboard>/s", "Keyboard&Mouse").With("Right", "<Keyboard>/d", "Keyboard&Mouse");
        move.AddBinding("<Gamepad>/leftStick").WithGroup("GamePad");
        asset.AddControlScheme("Keyboard&Mouse");
        asset.AddControlScheme("GamePad");
        return asset;
    }
}
