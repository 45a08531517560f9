// Scene part for issue 7: the player ship, its bullets and their pools, hit effects, OverDrive and turret options.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>Layers as the masks in the code treat them (FILES.md intro): 6 boss, 8 player normal shot, 9 chaser shot,
    /// 12 player body, 14 crash (the OverDrive sweep). Enemy bullets take a layer no mask names, so only they test.</summary>
    public const int PlayerShotLayer = 8, ChaserShotLayer = 9, EnemyBulletLayer = 11, PlayerLayer = 12, CrashLayer = 14;

    // a blank placeholder sprite on a child named name (or on go when given)
    static SpriteRenderer BlankSprite(string name, Transform parent, GameObject go = null)
    {
        var sr = Add<SpriteRenderer>(go ?? New(name, parent));
        sr.sprite = UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sr.material = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        return sr;
    }

    /// <summary>The OverDrive sweep (ODAction).</summary>
    static void OverDrive()
    {
        // ----- OverDrive sweep: parked below the screen at y -15 (its local origin, where ODAction holds it during OverDrive),
        // its 3x12 box (top at y -9) out of the Zakos' reach (down to y -7.9);
        // during OverDrive it rises under the player's x with a tall crash box (layer 14: Zako hp -> 0, enemy bullets gone)
        // that shrinks as ODTimer drains -----
        var odRoot = New("OverDrive");
        odRoot.transform.position = new Vector3(0, -15, 0);
        var od = New("ODAction", odRoot.transform);
        od.layer = CrashLayer;
        var restBox = new Vector2(3, 12); // the box's size before the first OverDrive and after each one
        var odBox = Add<BoxCollider2D>(od, new { size = restBox });
        var odPs = Add<ParticleSystem>(od);
        var psMain = odPs.main; psMain.playOnAwake = false;
        var rot = Add<ObjectRotRock>(od);
        rot.enabled = false;
        var odTrail = Add<TrailRenderer>(New("ODTrail", od.transform), new { time = 0.3f });
        var odShield = New("ODShield", null, false);
        BlankSprite("ODShieldSprite", odShield.transform);
        Add<ODAction>(od, new
        {
            ps = odPs, objectRot = rot, shield = odShield, hitCollider = odBox, trails = new List<TrailRenderer> { odTrail },
            pos = new Vector2(0, 9), boxDis = new Vector2(3, 44), boxDisClose = restBox,
            openD = 0.3f, closeD = 0.3f, PSdistance = 3f, PsDistanceClose = 0.5f,
            openEase = DG.Tweening.Ease.OutQuad, closeEase = DG.Tweening.Ease.InQuad,
        });
    }

    static partial void Player()
    {
        OverDrive();

        // ----- bullet data: PM.bulletDatas[bulletDataCount].wait is the fire interval -----
        var normalShot = Asset<BulletData>("NormalShot", new { bulletType = PlayerManager.BulletType.Normal, wait = 0.1f, missileSpeed = 20f });
        var wayShot = Asset<BulletData>("WayShot", new { bulletType = PlayerManager.BulletType.Way, wait = 0.15f, missileSpeed = 16f });
        var homingShot = Asset<BulletData>("HomingShot", new
        {
            bulletType = PlayerManager.BulletType.Laiser, wait = 0.2f, missileSpeed = 10f, stopDuration = 0.2f, accellDuration = 0.3f,
        });
        var enemyShot = Asset<BulletData>("EnemyShot", new { wait = 1f, missileSpeed = 5f });
        var pm = Object.FindObjectOfType<PlayerManager>();
        pm.bulletDatas = new List<BulletData> { normalShot, wayShot, homingShot };

        // ----- bullet prefabs (inactive templates; UnitPool clones them) -----
        // Player shots fly along local +x: the templates face up (z = 90), BulletManager adds the shot angle.
        Unit PlayerShot(string name, BulletData data)
        {
            var go = New(name, null, false);
            go.layer = PlayerShotLayer;
            go.transform.eulerAngles = new Vector3(0, 0, 90);
            var unit = Add<Unit>(go);
            var box = Add<BoxCollider2D>(go, new { size = new Vector2(0.4f, 0.15f) });
            Add<Bullet>(go, new { collider2d = box, bulletData = data, bulletElement = PlayerManager.SubBullet.Laser, sprite = BlankSprite(name + "Sprite", go.transform) });
            return unit;
        }
        Unit HomingShot(string name, int layer, Transform home = null)
        {
            var go = New(name, null, false);
            go.layer = layer;
            var unit = Add<Unit>(go, home == null ? null : new { parent = home });
            var trail = Add<TrailRenderer>(go, new { time = 0.3f });
            Add<HormingBullet>(go, new { trail, hitColl = Add<CircleCollider2D>(go, new { radius = 0.15f }), bulletData = homingShot });
            BlankSprite(name + "Sprite", go.transform);
            return unit;
        }
        Unit EnemyShot(string name, float radius, float size)
        {
            var go = New(name, null, false);
            go.layer = EnemyBulletLayer;
            go.transform.localScale = Vector3.one * size;
            var unit = Add<Unit>(go);
            var circle = Add<CircleCollider2D>(go, new { radius });
            Add<EnemyBullet>(go, new { collider2d = circle, sprite = BlankSprite(name + "Sprite", go.transform), rotationSpeed = 360f, bulletData = enemyShot });
            return unit;
        }
        Unit Effect(string name)
        {
            var go = New(name, null, false);
            var unit = Add<Unit>(go);
            Add<ParticleSystem>(go);
            Add<RamainHitCollision>(go); // hides the effect after 12 frames, which returns it to its pool
            return unit;
        }

        var bullets = New("BulletManager");
        var chaserHome = New("ChaserPool", bullets.transform); // chaser shots are parented to their target; Unit brings them back here
        Add<BulletManager>(bullets, new
        {
            normalBullet = PlayerShot("PlayerBullet", normalShot),
            threeWaySPBullet = PlayerShot("ThreeWayBullet", wayShot),
            hormingBullet = HomingShot("HomingBullet", ChaserShotLayer),
            EnemyBullet = EnemyShot("EnemyBullet", 0.12f, 1f),
            EnemyBulletMiddle = EnemyShot("EnemyBulletMiddle", 0.12f, 2f),
            // fired at the player's position by the chaser skills (HitChaiser, ChargeHoming, PlayerCounter) and aimed at the
            // boss: a homing shot; ZakoChaiserBullet sets its layer (8 or 9) and parents it to the enemy
            EnemyZakoChaiser = HomingShot("EnemyZakoChaiser", ChaserShotLayer, chaserHome.transform),
            plusePos = new Vector2(0, 0.5f),
        });

        var ui = NewUI("UIButtonEffect", null, 0, 0, 100, 100, false);
        Add<Image>(ui);
        Add<BulletEffectConecter>(New("BulletEffectConecter"), new
        {
            explodeBullet = Effect("ExplodeEffect"),
            BossHitEffect = Effect("BossHitEffect"),
            BossCoreHitEffect = Effect("BossCoreHitEffect"),
            UIButtonEffect = Add<Unit>(ui),
        });

        // ----- the player ship (layer 12 body), parked below the screen. Its controller starts disabled: its Awake enables it
        // at battleStart, and its Start then places the ship and flies it in. sliderSet (LimitTimerSliderSet) is set by the
        // Rounds part -----
        var player = New("Player");
        player.layer = PlayerLayer;
        player.transform.position = camera.ViewportToWorldPoint(new Vector3(0.5f, -0.25f, 10));
        Add<CircleCollider2D>(player, new { radius = 0.3f });
        var body = New("PlayerSprite", player.transform);
        Add<HitMaterialSetter>(body, new
        {
            sprite = BlankSprite(null, body.transform, body),
            hitEffect = new Material(Shader.Find("Sprites/Default")) { name = "PlayerHitFlash" },
        });
        ParticleSystem Jumming(string name)
        {
            var ps = Add<ParticleSystem>(New(name, player.transform));
            var main = ps.main; main.playOnAwake = false; main.loop = false; main.duration = 1f;
            return ps;
        }
        Add<NewPlayerControler>(player, new
        {
            enabled = false, speed = 8f, waitTime = 0.1f, chargeCoolTime = 1f, sprite = body, startDuration = 1f,
            jumming = Jumming("Jumming"), jumming2 = Jumming("Jumming2"), rotSpeed = 100f, yAngle = 30f,
        });

        // ----- turret options: createOption of them, children of the manager -----
        var turret = New("TaretUnit", null, false);
        var shotPos = New("ShotPos", turret.transform);
        shotPos.transform.localPosition = new Vector3(0.5f, 0, 0);
        Add<Unit>(turret);
        Add<TaretUnit>(turret, new
        {
            Rposition = new Vector2(1f, -0.3f), Lposition = new Vector2(-1f, -0.3f),
            secondR = new Vector2(0.25f, 0), secondL = new Vector2(-0.25f, 0),
            distance = 2f, duration = 0.5f, startAngle = 90f, shotPos, sprite = BlankSprite("TaretSprite", turret.transform),
        });
        Add<TarretOptionManager>(New("TarretOptionManager"), new { optionItem = turret.GetComponent<Unit>() });
    }
}
