// Scene part for issue 8: enemy waves (EnemyBulletPuttern, ObjectCreater with its Zako prefab, EnemyPackData and
// EnemyBodyType assets) and the boss ("Boss" on layer 6 with Boss, BossAction, BossAnimation, the HP bar, the shield burst).
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// This part finds an EnemyManager, then builds the wave data assets and the pooled Zako
    /// template for ObjectCreater. It also builds the boss with its animation, shield burst and
    /// world-space HP bar. Last, it hands the boss, body types and start values to that
    /// EnemyManager.
    /// </summary>
    static partial void Enemies()
    {
        // This part can return null when no EnemyManager exists. The wiring at the end is then
        // skipped, but every object below is still created.
        var em = Object.FindObjectOfType<EnemyManager>();

        Add<EnemyBulletPuttern>(New("EnemyBulletPuttern"));

        // ----- data assets -----
        var bodies = new[]
        {
            Body("BodyDelta", EnemyBodyType.BodyType.delta, new Color(1f, 0.3f, 0.3f), 1f, 1f),
            Body("BodySquear", EnemyBodyType.BodyType.squear, new Color(0.3f, 0.6f, 1f), 0.8f, 1.5f),
            Body("BodyCross", EnemyBodyType.BodyType.cross, new Color(1f, 0.8f, 0.2f), 1.25f, 0.75f),
        };
        // There is one pack per bullet type. They differ only in count, angle and repeat ranges,
        // bullet type and the middle-size flag; see Pack below. ObjectCreater receives them in
        // this order with count 0.
        var packs = new List<EnemyPackData>
        {
            Pack("PackStraight", EnemyData.Bullet.straight, new Vector2Int(3, 7), new Vector2Int(60, 120), new Vector2Int(1, 3), false),
            Pack("PackLockon", EnemyData.Bullet.lockon, new Vector2Int(1, 5), new Vector2Int(30, 60), new Vector2Int(1, 3), false),
            Pack("PackLoop", EnemyData.Bullet.loop, new Vector2Int(1, 1), new Vector2Int(90, 360), new Vector2Int(5, 15), false),
            Pack("PackDoubleLoop", EnemyData.Bullet.doubleLoop, new Vector2Int(1, 1), new Vector2Int(90, 360), new Vector2Int(5, 15), false),
            Pack("PackRandam", EnemyData.Bullet.randam, new Vector2Int(3, 8), new Vector2Int(360, 360), new Vector2Int(1, 2), true),
            Pack("PackMix", EnemyData.Bullet.mix, new Vector2Int(3, 5), new Vector2Int(45, 90), new Vector2Int(1, 3), true),
        };

        // ----- Zako prefab (pooled by ObjectCreater) -----
        var zako = New("Zako", null, false);
        zako.layer = 7; // Zako body: in no collision mask (the Zako polls for the shots itself)
        // This Unit is the pool member that ObjectCreater's normalEnemy clones.
        var zakoUnit = Add<Unit>(zako);
        // One collider is shared: Zako gets it as collider2d and EnemySearch as coll.
        var zakoCol = Add<CircleCollider2D>(zako, new { radius = 0.4f });
        var zakoBody = Add<SpriteRenderer>(New("ZakoBody", zako.transform), new { sprite = Placeholder("ZakoSprite") });
        var zakoOutline = Add<SpriteRenderer>(New("ZakoOutline", zako.transform), new { sprite = Placeholder("ZakoOutlineSprite") });
        // The mask uses alphaCutoff 1, so only fully opaque pixels of its sprite count as mask
        // area.
        var zakoMask = Add<SpriteMask>(New("ZakoMask", zako.transform), new { sprite = Placeholder("ZakoMaskSprite"), alphaCutoff = 1f });
        var zakoPs = Burst("ZakoExplosion", zako.transform);
        // Zako gets a base material and a separate hit-effect material, both made with the
        // Sprites/Default shader.
        var zakoBase = Mat("ZakoBase");
        Add<Zako>(zako, new
        {
            collider2d = zakoCol, ps = zakoPs, sprite = zakoBody, outLine = zakoOutline, spriteMask = zakoMask,
            baseMat = zakoBase, hitEffect = Mat("ZakoHitEffect"), hp = 1, cooldownSeconds = 0.25f,
        });
        Add<EnemySearch>(zako, new { coll = zakoCol });

        // ObjectCreater starts with create off and count 0, so it holds the pool and packs but is
        // not set to spawn.
        Add<ObjectCreater>(New("ObjectCreater"), new { normalEnemy = zakoUnit, enemyPackDatas = packs, create = false, count = 0 });

        // ----- the boss -----
        var boss = New("Boss");
        boss.layer = 6; // boss: the player shots' mask (1 << 6)
        var bossCol = Add<CircleCollider2D>(boss, new { radius = 1f });
        var shadowObj = New("BossShadow", boss.transform);
        var shadow = Add<SpriteRenderer>(shadowObj, new { sprite = Placeholder("BossShadowSprite") });
        var line = Add<SpriteRenderer>(New("BossLine", boss.transform), new { sprite = Placeholder("BossLineSprite") });
        var body = Add<SpriteRenderer>(New("BossBody", boss.transform), new { sprite = Placeholder("BossBodySprite") });
        var core = Add<SpriteRenderer>(New("BossCore", boss.transform), new { sprite = Placeholder("BossCoreSprite") });
        // The shield overlay starts disabled, and Boss receives it as shield.
        var shieldOverlay = Add<SpriteRenderer>(New("BossShield", boss.transform), new { sprite = Placeholder("BossShieldSprite"), enabled = false });
        var bossPs = Burst("BossExplosion", boss.transform);

        // The burst is a child of the boss, so it follows the boss wherever it moves.
        var burst = New("BossShieldBurst", boss.transform);
        var burstSprite = Add<SpriteRenderer>(burst, new { sprite = Placeholder("BossShieldBurstSprite") });
        var burstMask = Add<SpriteMask>(burst, new { sprite = Placeholder("BossShieldBurstMask") });
        var burstPs = Burst("BossShieldBurstParticles", burst.transform);
        // The burst tweens from baseColor to color, which differ only in alpha (1 to 0). Its size
        // goes from baseSize 1x1 to 3x3 over 0.5 s with OutCirc easing.
        Add<BossShiledAnimation>(burst, new
        {
            duration = 0.5f, size = new Vector2(3f, 3f), baseSize = Vector2.one, color = new Color(0.4f, 0.9f, 1f, 0f),
            baseColor = new Color(0.4f, 0.9f, 1f, 1f), ease = Ease.OutCirc, ps = burstPs, sprite = burstSprite, spriteMask = burstMask,
        });

        // HP bar over the boss (world-space canvas): HP fill, delayed catch-up fill, and the shield gauge material (_Slider)
        var bar = NewUI("BossHPBar", boss.transform, 0, 1.4f, 2.4f, 0.2f);
        // A world-space canvas under the boss keeps the bar 1.4 units above the boss origin as it
        // moves.
        Add<Canvas>(bar, new { renderMode = RenderMode.WorldSpace });
        var barBg = Add<Image>(NewUI("BossHPBack", bar.transform, 0, 0, 2.4f, 0.2f));
        // Back, delay and fill are siblings in that order, so later ones draw on top. The red
        // delay fill shows only where it is ahead of the HP fill.
        var barDelay = Add<Image>(NewUI("BossHPDelay", bar.transform, 0, 0, 2.4f, 0.2f), new { type = Image.Type.Filled, fillMethod = Image.FillMethod.Horizontal, color = new Color(1f, 0.4f, 0.4f) });
        var barFill = Add<Image>(NewUI("BossHPFill", bar.transform, 0, 0, 2.4f, 0.2f), new { type = Image.Type.Filled, fillMethod = Image.FillMethod.Horizontal });
        // HPSliderSet and the gauge Image share this one material, so values HPSliderSet writes on
        // it show on the gauge. Program's dump reads it as _Slider.
        var gaugeMat = new Material(Shader.Find("UI/ShieldGauge")) { name = "BossShieldGauge" };
        Add<Image>(NewUI("BossShieldGauge", bar.transform, 0, -0.15f, 2.4f, 0.08f), new { material = gaugeMat });
        Add<HPSliderSet>(bar, new { material = gaugeMat, duration = 1f, image = barFill, delayImage = barDelay, bg = barBg });

        // Boss gets the core sprite and the same collider that EnemySearch receives below.
        Add<Boss>(boss, new { collider2d = bossCol, sprite = core, shield = shieldOverlay });
        Add<BossAction>(boss);
        // Line, body and shadow start transparent and fade to the next colours. The shadow also
        // scales from zero to one, and the whole entrance is timed by startDuration 1.5 s.
        Add<BossAnimation>(boss, new
        {
            line = new Color(1f, 1f, 1f, 0f), based = new Color(0.2f, 0.2f, 0.2f, 0f), shadow = new Color(0f, 0f, 0f, 0f),
            nextLine = Color.white, nextBased = new Color(0.8f, 0.1f, 0.2f), nextShadow = new Color(0f, 0f, 0f, 0.5f),
            lineObj = line, baseObj = body, shadowObj = shadow, lineDuration = 1f, baseDuration = 1f, startDuration = 1.5f,
            lineEase = Ease.OutSine, baseEase = Ease.OutSine, shadowSize = Vector3.zero, shadowNextSize = Vector3.one,
            shadowObjct = shadowObj, ps = bossPs,
        });
        Add<EnemySearch>(boss, new { coll = bossCol });

        if (em != null)
        {
            em.boss = boss;
            em.enemyBodyTypes = bodies;
            em.startAnimationDuration = 0.5f;
            // The enemy level starts at 1 whenever an EnemyManager was found.
            em.enemyLevel.Value = 1;
        }

        static Material Mat(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };

        static Sprite Placeholder(string name)
        {
            // Each placeholder gets its own blank 4x4 texture, with its pivot at the centre.
            var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        // A one-shot particle burst, played by the scripts (not on enable).
        static ParticleSystem Burst(string name, Transform parent)
        {
            // ParticleSystem.main is a view onto the system, so setting its fields changes the
            // system itself. With playOnAwake off, a burst plays only when a script calls it.
            var ps = Add<ParticleSystem>(New(name, parent));
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = 1f;
            return ps;
        }

        // Each body type gets its own materials and sprite named from its asset name, for example
        // "BodyDeltaMat" and "BodyDeltaSprite".
        static EnemyBodyType Body(string name, EnemyBodyType.BodyType type, Color color, float speed, float health) =>
            Asset<EnemyBodyType>(name, new
            {
                mat = Mat(name + "Mat"), outlineMat = Mat(name + "OutlineMat"), sprite = Placeholder(name + "Sprite"),
                colors = color, bodyType = type, speedMulty = speed, helthMulty = health,
            });

        // Every pack shares the same shot wait (1.2, 0.6) and shot speed (4, 8) pairs.
        static EnemyPackData Pack(string name, EnemyData.Bullet bullet, Vector2Int count, Vector2Int angle, Vector2Int repeat, bool middle) =>
            Asset<EnemyPackData>(name, new
            {
                shotCount = count, shotAngle = angle, shotRepeat = repeat, enemyShotWait = new Vector2(1.2f, 0.6f),
                enemyShotSpeed = new Vector2(4f, 8f), bulletType = bullet, middleSize = middle,
            });
    }
}
