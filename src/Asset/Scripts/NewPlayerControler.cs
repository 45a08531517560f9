/*
 * Drives the player ship in battle. Each frame it reads move, fire and parry input from
 * GameAction, moves and clamps the ship, counts down a fire timer that spawns bullets through
 * BulletManager, and judges parry presses against the timing window held in PlayerManager. Nearly
 * all shared state lives in PlayerManager reactive properties, which the subscriptions built in
 * Start both read and write. Awake must run first: it resolves the singletons, snapshots default
 * values and passes restorer callbacks to RegisterDefaultRestorer. Start then wires the per-frame
 * streams and ends by registering the two skill switches. Size skills come in through
 * CreateSkillStream and OnReapplySkill.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Operators;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using DG;
using DG.Tweening;
using static System.TimeZoneInfo;
using System;

public class NewPlayerControler : SkillReactiveUnit
{
    /// <summary>
    /// Resolved in Awake. Start, the animations and every stream lambda read its input actions and
    /// camera, so none of them can run before Awake.
    /// </summary>
    GameAction action;
    PlayerManager playerManager;

    [SerializeField]
    float speed;
    /// <summary>
    /// Only seeds the first reload in Start. Every later reload takes its wait from the bulletDatas
    /// entry.
    /// </summary>
    [SerializeField]
    float waitTime; //次の弾を撃つまでの待ち時間
    /// <summary>
    /// PlayerChargeReset copies this into chargeCool.
    /// </summary>
    [SerializeField]
    float chargeCoolTime;
    BulletManager bulletManager;

    /// <summary>
    /// The visual child that PlayerMove tilts around Y, while the root transform does the actual
    /// moving.
    /// </summary>
    [SerializeField]
    GameObject sprite;

    //呼び出し時に一度だけ呼ばれる
    protected override void Awake()
    {
        base.Awake();

        action            = SingletonMonoBehaviour<GameAction>.Instance;

        playerManager     = SingletonMonoBehaviour<PlayerManager>.Instance;

        // ObserveEveryValueChanged emits the current value and then each change. The Where
        // therefore passes once for each entry into battleStart, and the component is re-enabled.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>
            {
                enabled = true;
            })
            .AddTo(gameObject);


        // 維持したい初期値を保存（キーは機能名に合わせて）
        if (_defaultSnapshot == null)
        {
            // Filled only when still null, so the first values captured are kept. ApplySizeDown,
            // ApplySizeUp, LockAutoCharge and LockLimitTimer compute from these defaults rather
            // than from current values, so speed and attack don't compound across repeated size
            // skills.
            _defaultSnapshot = new SkillSnapshot
            {
                Scale = transform.localScale,
                Speed = speed,
                MaxGauge = playerManager.ChargeGaugeMax,
                BaseAttack = playerManager.baseAttack.Value,
                invincibleTime = playerManager.invincibleTime.Value
                
            };
        }

        // Only speed, scale and attack are restored here. MaxGauge and invincibleTime are put back
        // by LockAutoCharge and LockLimitTimer when those switches lock.
        RegisterDefaultRestorer(() => speed = _defaultSnapshot.Value.Speed);
        RegisterDefaultRestorer(() => transform.localScale = _defaultSnapshot.Value.Scale);
        RegisterDefaultRestorer(() => playerManager.baseAttack.Value = _defaultSnapshot.Value.BaseAttack);
       
    }

    /// <summary>
    /// Every size change goes through here. It logs the old and new scale and the calling method's
    /// name, read from stack frame 1, before assigning.
    /// </summary>
    public void SetScale(Vector3 scale)
    {
        // デバッグログ: 何が呼んだか分かるように
        Debug.Log($"[Scale変更] {transform.localScale} → {scale} (呼び出し元: {new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name})");
        transform.localScale = scale;
    }

    //初期化時に一度だけ呼ばれる
    protected override void Start()
    {
        // At this target, the DelayFrame(60) in UnLockAutoCharge lasts about one second.
        Application.targetFrameRate = 60;

        base.Start();
        bulletManager = SingletonMonoBehaviour<BulletManager>.Instance;

        // In this class bulletCount is set only here. It is the index into bulletDatas for every
        // reload, so it must stay within that list's range.
        bulletCount = playerManager.bulletDataCount.Value;
        //発射できるまでのタイマーを初期化
        timer = playerManager.bulletDatas[bulletCount].wait;

        // The clamp bounds are taken once, from viewport 0.02 to 0.99 on both axes. A later camera
        // change does not update them.
        Vector2 max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.99f, 0.99f));
        Vector2 min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.02f, 0.02f));

        //発射できるまでのタイマーを初期化
        timer = waitTime;

        

        // Starts below the screen, at the same viewport point StartAnimation tweens from.
        this.transform.position = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.5f, -0.25f));

        //プレイヤーのアニメーション終了後にスタートさせる
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
        .Where(a => a == PlayerManager.GameState.battleStart)
        .Subscribe(_ =>
        {
            StartAnimation();
            playerManager.bulletAngle.Value = 0.0f;
        })
        .AddTo(gameObject);

        // Both limits follow the unlocked skill count at twice its value; for example, 3 unlocked
        // gives 6 of each.
        this.ObserveEveryValueChanged(_ => playerManager.UnLockSkillCount.Value)
            .Subscribe(a => { 
                SingletonMonoBehaviour<PlayerManager>.Instance.createOption.Value = a * 2;
                SingletonMonoBehaviour<PlayerManager>.Instance.tarretLimit.Value = a * 2;
            })
            .AddTo(this.gameObject);




        // On battleEnd the ship either flies off the top of the screen or plays the game-over
        // sequence, depending on gameOver.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
       .Where(a => a == PlayerManager.GameState.battleEnd)
       .Subscribe(_ =>
       {


           if (!playerManager.gameOver.Value)
           {
               EndAnimation();
           }
           else
           {
               GameOverAniamation();
           }
       })
       .AddTo(gameObject);



        playerManager.playerPosition.Value = this.transform.position;

        //Playerの移動処理
        this.UpdateAsObservable()
           .Where(_ => 0.0f < playerManager.gameSpeed)
           .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle) //プレイ中のみ更新
            .Subscribe(_ =>
            {
                if (action._parryAction.IsPressed())
                {
                    multySpeed = 0.5f;
                }
                else
                {
                    multySpeed = 1;
                }
                PlayerMove(action._moveAction.ReadValue<Vector2>());


            })
            .AddTo(this.gameObject);

        //プレイヤー移動制限
        this.UpdateAsObservable()
            .DistinctUntilChanged(_ => this.transform.position)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle) //プレイ中のみ更新
            .Subscribe(_ =>
            {
                playerManager.playerPosition.Value = this.transform.position;

                // For example, with max.x at 8 and the ship at 8.3, x becomes 8.
                float x = Mathf.Clamp(this.transform.position.x, min.x, max.x);
                float y = Mathf.Clamp(this.transform.position.y, min.y, max.y);

                this.transform.position = new Vector2(x, y);
            });


        //弾の発射リロード
        this.UpdateAsObservable()
            .Where(_ => action._fireAction.IsPressed())
            .Where(_ => 0.0f < timer)
            .Where(_ => 0.0f < playerManager.gameSpeed)
            .Subscribe(_ =>
            {
                // Holding fire resets the release timer and clears itemKaisyu, unless chaffAciton
                // is set.
                noFire = 0.0f;
                if ( !playerManager.chaffAciton.Value)
                {
                    playerManager.itemKaisyu.Value = false;
                }

                if (playerManager.inpactAttack.Value)
                {
                    timer -= Time.deltaTime * 2;
                }
                else
                {
                    timer -= Time.deltaTime;
                }


            })
           .AddTo(this.gameObject);

        // Release time accumulates scaled by gameSpeed. At a gameSpeed of 0.5, the 0.15 threshold
        // takes 0.3 real seconds.
        this.UpdateAsObservable()
            .Where(_ => !action._fireAction.IsPressed())
            .Where(_ => !playerManager.itemKaisyu.Value)
            .Where(_ => 0.0f < playerManager.gameSpeed)
            .Subscribe(_ =>
            {
                noFire += Time.deltaTime  * playerManager.gameSpeed;
                if (0.15f <= noFire)
                {
                    playerManager.itemKaisyu.Value = true;
                }

            })
            .AddTo(this.gameObject);

        this.UpdateAsObservable()
            .Where(_ => timer <= 0.0f)
            .Subscribe(_ =>
            {
                if ( playerManager.inpactAttack.Value)
                {
                    CreateBullet(PlayerManager.BulletType.Laiser);
                }
                else 
                {
                    CreateBullet(PlayerManager.BulletType.Normal);
                }

                timer = playerManager.bulletDatas[bulletCount].wait;
                playerManager.fire.Value = true;
                

            })
             .AddTo(this.gameObject);

        // Each true frame is echoed one frame later as false, so observers see fire as a short
        // pulse after each shot.
        this.UpdateAsObservable()
            .Where(_ => playerManager.fire.Value)
            .DelayFrame(1)
            .Subscribe(_ =>
            {
                playerManager.fire.Value = false;
            })
            .AddTo(this.gameObject);

        //ガード
        this.ObserveEveryValueChanged(_ => action._parryAction.WasPressedThisFrame())
            .Where(_ => !playerManager.GamePause)
            .Where(_ => playerManager.lockOn.Value)
         .Where(a => a)
         .Subscribe(_ =>
         {
             // For example, with min 0.1 and max 0.3: 0.2 takes this shield branch, 0.05 takes the
             // branch below, and 0.4 takes neither.
             if (playerManager.setsunaMin.Value < playerManager.setsunaTime.Value && playerManager.setsunaTime.Value <= playerManager.setsunaMax.Value)
             {
                 SingletonMonoBehaviour<SEManager>.Instance.Play("SE/Shield", 0.7f,pitch:1f);
                 playerManager.userData.parryTime += playerManager.setsunaTime.Value;
                 playerManager.shieldAction.Value = true;
                 playerManager.lockOn.Value = false;

                 // Keeps the smallest reaction time seen. This branch also stores it in
                 // userData.parryFast.
                 if (playerManager.setsunaTime.Value < playerManager.HighReflexesTime.Value)
                 {
                     playerManager.HighReflexesTime.Value = playerManager.setsunaTime.Value;
                     playerManager.userData.parryFast = playerManager.setsunaTime.Value;
                 }
                 playerManager.setsunaTime.Value = 0;
                 // Only this branch resets gameSpeed to 1.
                 playerManager.gameSpeed = 1.0f;
             }
             else if (playerManager.setsunaTime.Value <= playerManager.setsunaMin.Value)
             {
                 SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddParrieSucces", 1.0f, pitch: 1f);
                 playerManager.userData.parryTime += playerManager.setsunaTime.Value;
                 playerManager.userData.parrySucces += 1;
                 // Once set, this doubles the reload rate, switches shots to Laiser and stops the
                 // sprite tilt in PlayerMove.
                 playerManager.inpactAttack.Value = true;
                 playerManager.shieldAction.Value = true;
                 playerManager.lockOn.Value = false;

                 playerManager.parrySucces.Value = true;
                 if (playerManager.setsunaTime.Value < playerManager.HighReflexesTime.Value)
                 {
                     playerManager.HighReflexesTime.Value = playerManager.setsunaTime.Value;
                 }
                
                 playerManager.setsunaTime.Value = 0;
             }
             

         })
            .AddTo (this.gameObject);

        //ガードミス
        this.ObserveEveryValueChanged(_ => action._parryAction.WasPressedThisFrame())
           .Where(_ => playerManager.setsunaOn.Value)
           .Where(a => a)
           .Where(_ => !playerManager.missGird.Value)
           .Where(_ => playerManager.fireCountDown.Value)
           .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
           .Where(_ => !playerManager.GamePause)
           .Subscribe(_ =>
           {
               playerManager.userData.parryTime += playerManager.setsunaTime.Value;
               playerManager.missGird.Value = true;
           })
           .AddTo(this.gameObject);

        //追従攻撃命中
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where (a =>a)
            .Subscribe(_=>
            {
                playerManager.LockOnCancel.Value = true;
            })
            .AddTo(this.gameObject);


        //敵の攻撃を避ける
        this.ObserveEveryValueChanged(_ => playerManager.playerHit.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Where(_ => !playerManager.GamePause)
         .Subscribe(_ =>
         {
             SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddHiTDCustam", 1.0f);
         })
        .AddTo(this.gameObject);

        //ガードミス
        this.ObserveEveryValueChanged(_ => playerManager.setsunaTime.Value)
        .Where(_ => playerManager.lockOn.Value)
        .Where(_ => !playerManager.missGird.Value)
        .Where(a => playerManager.setsunaMax.Value < a)
        .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
        .Subscribe(_ =>
        {
            playerManager.missCount.Value += 1;
            playerManager.missGird.Value = true;
        })
        .AddTo(this.gameObject);

        // Called last, so the skill streams start only after the singletons and timers are set up.
        SetSKillSwitch();
    }
    public void SetSKillSwitch()
    {
        // The unlock lambda reads the skill's value from SkillDatabase each time it is invoked,
        // not once at registration.
        RegisterSwitch(
             SkillType.PlayerAutoCharge,                                                                      
          LockAutoCharge,
          () => UnLockAutoCharge(SingletonMonoBehaviour<SkillDatabase>.Instance.Value(SkillType.PlayerAutoCharge))
            
        );

        RegisterSwitch(
           SkillType.PlayerLimitTimerStop,
           LockLimitTimer,
            () => UnLockLimitTimer(SingletonMonoBehaviour<SkillDatabase>.Instance.Value(SkillType.PlayerLimitTimerStop))

        );
    }


    /// <summary>
    /// Tweens from below the screen up to viewport y 0.3, publishing the position every update. The
    /// limit-timer slider is enabled only once the tween completes.
    /// </summary>
    public void StartAnimation()
    {
        Vector2 startPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.5f, -0.25f));

        Vector2 downPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.5f, 0.3f));
        
        this.transform.DOMove(downPosition, startDuration)
            .SetEase(Ease.OutBack)
            .From(startPosition, true)
            .OnUpdate(() => { playerManager.playerPosition.Value = transform.position; })
            .OnComplete(() => { sliderSet.enabled = true; });
    }

    /// <summary>
    /// Empties the charge, clears chaffAciton and restarts the charge cooldown from chargeCoolTime.
    /// </summary>
    public void PlayerChargeReset()
    {
        playerManager.ChaffChrge.Value = 0;
        playerManager.chaffAciton.Value = false;
        chargeCool = chargeCoolTime;
    }

    /// <summary>
    /// playerAnima is set only when the flight to viewport y 1.3 completes.
    /// </summary>
    public void EndAnimation()
    {
        Vector2 sourcePosition = this.transform.position; // 現在の位置を移動元とする
        Vector2 upPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.5f, 1.3f));     //画面上部の移動先

        this.transform.DOMove(upPosition, startDuration)
            .SetEase(Ease.InExpo)
            .From(sourcePosition,true)
            .OnUpdate(() => { playerManager.playerPosition.Value = transform.position; })
            .OnComplete(() => { playerManager.playerAnima = true; });
    }

    /// <summary>
    /// The tilt moves toward ±yAngle at rotSpeed degrees per unscaled second and eases back to 0
    /// with no horizontal input; the clamp keeps it from crossing 0. For example, with rotSpeed 100
    /// and yAngle 30, full tilt takes 0.3 s. Movement uses Time.deltaTime and multySpeed, not
    /// gameSpeed.
    /// </summary>
    public void PlayerMove(Vector2 vector2)
    {
        if (!playerManager.inpactAttack.Value)
        {
            if (0 < vector2.x)
            {
                rotY += Time.unscaledDeltaTime * rotSpeed;
                rotY = Mathf.Clamp(rotY, -yAngle, yAngle);
            }
            if (0 > vector2.x)
            {
                rotY -= Time.unscaledDeltaTime * rotSpeed;
                rotY = Mathf.Clamp(rotY, -yAngle, yAngle);
            }
            if (vector2.x == 0)
            {
                if (0 < rotY)
                {
                    rotY -= Time.unscaledDeltaTime * rotSpeed;
                    rotY = Mathf.Clamp(rotY, 0, yAngle);
                }
                if (rotY < 0)
                {
                    rotY += Time.unscaledDeltaTime * rotSpeed;
                    rotY = Mathf.Clamp(rotY, -yAngle, 0);
                }
            }

            // Keeps the sprite's existing z rotation.
            sprite.transform.eulerAngles = new Vector3(0, rotY, sprite.transform.eulerAngles.z);
        } 

        //移動
        transform.position += (Vector3)vector2 * speed * Time.deltaTime * multySpeed;
    }

    /// <summary>
    /// The 3 s shake is joined with a 2 s drop that starts 1.5 s in, so the sequence ends at 3.5 s.
    /// </summary>
    public void GameOverAniamation()
    {
        Vector2 downPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.02f, -0.15f));     //敗北時の移動先

        endSeq = DOTween.Sequence();

        endSeq.Append(this.transform.DOShakePosition(3.0f, 0.5f).SetEase(Ease.Linear));
        endSeq.Join(this.transform.DOMoveY(downPosition.y, 2.0f).SetEase(Ease.InCirc).SetDelay(1.5f).OnUpdate(() => { playerManager.playerPosition.Value = transform.position; }));
    }

    [SerializeField]
    float timer;
    [SerializeField]
    float noFire;

    [SerializeField]
    float chargeCool;

    [SerializeField]
    ParticleSystem jumming;

    [SerializeField]
    ParticleSystem jumming2;

    int bulletCount;

    [SerializeField]
    LimitTimerSliderSet sliderSet;
    [SerializeField]
    float startDuration;

    [SerializeField]
    float multySpeed =1;

    /// <summary>
    /// Degrees per unscaled second used for the tilt in PlayerMove.
    /// </summary>
    public  float rotSpeed = 100;

    /// <summary>
    /// The current tilt, kept between -yAngle and yAngle.
    /// </summary>
    public float rotY;

    public float yAngle;

    int count;

    Sequence endSeq;

    Tween tween;
    /// <summary>
    /// Plays the system looping and grows its shape radius from 0 to 20 over one second, then turns
    /// looping off. ShapeModule and MainModule are Unity handles that write through to the system,
    /// so setting them in closures still takes effect.
    /// </summary>
    public void ScalePS(ParticleSystem particleSystem)
    {
        //弾幕ーーーーーーーーーーーーーーーーーーーーーーーーー
        particleSystem.Play();
        ParticleSystem.ShapeModule shape = particleSystem.shape;
        ParticleSystem.MainModule main = particleSystem.main;
        main.loop = true;


        float rate = 0.0f;
        tween = DOTween.To(
            getter: () => rate,
            setter: x =>
            {
                rate = x;
            },
            endValue: 20f,
            duration: 1f)
            .SetEase(Ease.InOutSine)
            .From(0,true)
            .OnUpdate(() =>
            {
                shape.radius = rate;
            })
            .OnComplete(() => { main.loop = false; });
    }

    /// <summary>
    /// In this class only Normal and Laiser are requested. Way is reachable only through other
    /// callers.
    /// </summary>
    public void CreateBullet(PlayerManager.BulletType bulletType)
    {
        //作成した球の座標
        Vector2 pos = this.transform.position;

        switch (bulletType)
        {
            case PlayerManager.BulletType.Normal:
                ShootSymmetric(playerManager.playerBulletCount.Value);
                break;
            case PlayerManager.BulletType.Way:
                SingletonMonoBehaviour<SEManager>.Instance.Play("SE/ThreeWay",0.2f,pitch:1.5f);
                // The five shots go out at -30, -15, 0, 15 and 30 degrees.
                for (int i = 0; i < 5; i++)
                {
                    //発射角変換
                    float angle = -30 + 15 * i;

                    //生成した弾を返す
                    bulletManager.SpThreeWayBullet(this.transform.position, angle, true);

                }
                break;
            case PlayerManager.BulletType.Laiser:
                //1発生成する
                SingletonMonoBehaviour<SEManager>.Instance.Play("SE/Laiser", 0.25f);
                bulletManager.HormingBullet(pos, playerManager.bulletAngle.Value,playerManager.optionBulletCount.Value);
               
                break;
        }

       
    }

    /// <summary>
    /// Spreads shots symmetrically about the ship with a fixed 0.5 spacing. For example, 3 shots
    /// give firstOffsetX = -0.5, at x offsets -0.5, 0 and 0.5; 2 shots sit at -0.25 and 0.25. A
    /// single shot spawns at the ship without the 0.25 lift. The sound plays once per volley.
    /// </summary>
    void ShootSymmetric(int shotCount)
    {
        if (shotCount <= 0) return;

        Vector2 basePos = this.transform.position;

        // ★ ここがポイント：総本数関係なく「弾ごとの横間隔」を固定！
        if (shotCount >= 2)
        {
            float bulletWidth = 0.5f;   // ← 弾の横幅（ワールド単位）
                                             // これが横方向のずれ量

            // 左右対称ずれ計算（2の倍数でも奇数でも綺麗に揃う魔法式）
            float firstOffsetX = -(bulletWidth * (shotCount - 1)) * 0.5f;

            Vector2 spawnPos = basePos;
            spawnPos.y += 0.25f;

            for (int i = 0; i < shotCount; i++)
            {
                Vector2 pos = spawnPos;
                pos.x += firstOffsetX + (bulletWidth * i);

                bulletManager.NormalBullet(pos, playerManager.bulletAngle.Value);
            }

        }
        else
        {
            bulletManager.NormalBullet(basePos, playerManager.bulletAngle.Value);
        }
        SingletonMonoBehaviour<SEManager>.Instance.Play("SE/NormalShot2", 0.2f);
    }

    /// <summary>
    /// The skill's power is read when the stream is created. Size skills return a one-element
    /// stream whose Do applies the change; other types go to the base class.
    /// </summary>
    protected override IObservable<UniRx.Unit> CreateSkillStream(SkillType type)
    {
        // ここはデータベースから「今装備中（Upgrade後）の値」を取る
        float power = SingletonMonoBehaviour<SkillDatabase>.Instance.Value(type);

        return type switch
        {
            // 縮小スキル
            SkillType.PlayerSizeDown => Observable.Return(UniRx.Unit.Default)
                .Do(_ => ApplySizeDown(power)),

            // 拡大スキル
            SkillType.PlayerSizeUp => Observable.Return(UniRx.Unit.Default)
                .Do(_ => ApplySizeUp(power)),

            _ => base.CreateSkillStream(type)
        };
    }

    /// <summary>
    /// Scale multiplies the current scale, so it compounds, but speed is derived from the default.
    /// For example, 0.75 gives 0.75 times the scale and 1.5 times the default speed.
    /// </summary>
    IObservable<UniRx.Unit> ApplySizeDown(float scale = .75f)
    {
        SetScale(transform.localScale * scale);
        speed = _defaultSnapshot.Value.Speed * scale * 2;
        Debug.Log($"[適用] サイズ: {transform.localScale}, 速度: {speed}");
        return Observable.Return(UniRx.Unit.Default);
    }

    IObservable<UniRx.Unit> ApplySizeUp(float size = 1.5f)
    {
        SetScale(transform.localScale * size);
        // The size is truncated to hundredths first; for example, 1.5 becomes 150, giving the
        // default attack times 150 divided by 100.
        playerManager.baseAttack.Value = (_defaultSnapshot.Value.BaseAttack * (int)(size * 100)) / 100;
        speed = _defaultSnapshot.Value.Speed * .5f;
        Debug.Log($"[適用] サイズ: {transform.localScale}, 速度: {speed}");
        return Observable.Return(UniRx.Unit.Default);
    }

    /// <summary>
    /// Reapplies the size skills with their current database value, through the same apply methods.
    /// </summary>
    protected override void OnReapplySkill(SkillType skill)
    {
        switch (skill)
        {
            case SkillType.PlayerSizeDown:
                ApplySizeDown(SingletonMonoBehaviour<SkillDatabase>.Instance.Value(skill));
                break;

            case SkillType.PlayerSizeUp:
                ApplySizeUp(SingletonMonoBehaviour<SkillDatabase>.Instance.Value(skill));
                break;
        }
    }

    /// <summary>
    /// Restores the default gauge and clears any charge before building the locked stream.
    /// </summary>
    IObservable<UniRx.Unit> LockAutoCharge()
    {
        {
            playerManager.ChargeGaugeMax = _defaultSnapshot.Value.MaxGauge;
            PlayerChargeReset();
        }

        // Publish().RefCount() shares one Update subscription between the two branches below. That
        // subscription is gated on battle, with no setsunaOn, OverDrive, lockOn or fireCountDown.
        var charging = this.UpdateAsObservable()
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(_ => !playerManager.setsunaOn.Value)
            .Where(_ => !playerManager.OverDrive.Value)
            .Where(_ => !playerManager.lockOn.Value)
            .Where(_ => !playerManager.fireCountDown.Value)
            .Publish()
            .RefCount();

        // Releasing parry while armed starts OverDrive only if chaff is above zero. The charge is
        // reset either way.
        var overDrive = charging
            .Where(_ => playerManager.chaffAciton.Value && !action._parryAction.IsPressed())
            .Do(_ =>
            {
                if (playerManager.chaff.Value > 0)
                {
                    playerManager.OverDrive.Value = true;
                    playerManager.ODTimer.Value = playerManager.ODTime.Value;
                    playerManager.ODPosition.Value = transform.position;
                    ScalePS(jumming);
                    jumming2.Play();
                }
                PlayerChargeReset();
            });

        // Holding parry while unarmed zeroes chaff and arms chaffAciton, which the overDrive
        // branch above then waits on.
        var overChaffSwitch = charging
            .Where(_ => !playerManager.chaffAciton.Value)
            .Where(_ => action._parryAction.IsPressed())
            .Do(_ =>
            {
                playerManager.chaff.Value = 0;
                playerManager.chaffAciton.Value = true;
            });

        return Observable.Merge(overDrive, overChaffSwitch);
    }

    /// <summary>
    /// The gauge maximum is the skill value truncated; for example, 5.9 gives 5. The truncated
    /// charge is compared each time it changes, and OverDrive starts when it equals the maximum
    /// under the same gates as the locked stream.
    /// </summary>
    IObservable<UniRx.Unit> UnLockAutoCharge(float maxCount)
    {
        //スキルを発動
        playerManager.ChargeGaugeMax = (int)maxCount;
        playerManager.chaffAciton.Value = true;

        return playerManager.ChaffChrge
            .ObserveEveryValueChanged(a => (int)a.Value)
            .Where(a => a == playerManager.ChargeGaugeMax)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(_ => !playerManager.setsunaOn.Value)
            .Where(_ => !playerManager.OverDrive.Value)
            .Where(_ => !playerManager.lockOn.Value)
            .Where(_ => !playerManager.fireCountDown.Value)
            .Do(_ =>
            {
                playerManager.OverDrive.Value = true;
                playerManager.ODTimer.Value = playerManager.ODTime.Value;
                playerManager.ODPosition.Value = transform.position;
                ScalePS(jumming);
                jumming2.Play();
                PlayerChargeReset();
            })
            .DelayFrame(60)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle
                     || playerManager.gameState.Value == PlayerManager.GameState.battleEnd
                     || playerManager.gameState.Value == PlayerManager.GameState.skillSelect
                     || playerManager.gameState.Value == PlayerManager.GameState.battleStart)
            .Do(_ =>
            {
                playerManager.chaff.Value = 0;
                playerManager.chaffAciton.Value = true;
            })
            .Select(_ => UniRx.Unit.Default);
    }

    /// <summary>
    /// Restores the default invincibleTime, then each battle frame drains limitTimer by deltaTime
    /// times gameSpeed, clamped at 0. At a gameSpeed of 0.5 it drains half a second per second.
    /// </summary>
    IObservable<UniRx.Unit> LockLimitTimer()
    {
        {
            playerManager.invincibleTime.Value = _defaultSnapshot.Value.invincibleTime;
        }

        return this.UpdateAsObservable()
              .Where(_ => 0 < playerManager.limitTimer.Value)
              .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
              .Do(_ =>
              {
                  var time = playerManager.limitTimer.Value - Time.deltaTime * playerManager.gameSpeed;
                  time = Mathf.Clamp(time, 0, playerManager.limitTimer.Value);

                  playerManager.limitTimer.Value = time;
              })
              .Select(_ => UniRx.Unit.Default);
    }

    /// <summary>
    /// Instead of draining, limitTimer grows at half the gameSpeed-scaled rate, capped at
    /// maxLimitTimer. It only changes while above 0, so once it reaches 0 it stays there.
    /// </summary>
    IObservable<UniRx.Unit> UnLockLimitTimer(float invincibleTime)
    {
        playerManager.invincibleTime.Value = invincibleTime;

        return this.UpdateAsObservable()
              .Where(_ => 0 < playerManager.limitTimer.Value)
              .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
              .Do(_ =>
              {
                  var time = playerManager.limitTimer.Value + Time.deltaTime * playerManager.gameSpeed / 2;
                  time = Mathf.Clamp(time, 0, playerManager.maxLimitTimer.Value);

                  playerManager.limitTimer.Value = time;
              })
              .Select(_ => UniRx.Unit.Default);
    }
}
