/*
 * Animates a boss sprite with DOTween and steers it from game state that UniRx observers watch on
 * the player and enemy managers. Entering battleStart plays an intro drop and color change. Once
 * battle runs and gameSpeed reaches 1, the boss moves to its first position. From there a loop
 * runs: SetState kills the running tweens and may wait a random delay, ExecuteStateMovement builds
 * one tween into _moveSequence, and that tween's OnComplete picks the next state and calls
 * SetState again. Every target is a camera viewport point turned into a world point on z = 0.
 * Stun, leaving battle and battleEnd stop the loop, and the end states play a defeat or retreat
 * animation.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using KanKikuchi.AudioManager;
using System;

public class BossAnimation : MonoBehaviour
{
    /// <summary>
    /// Start colors for the three sprite layers, set by StartAnimation; the intro tweens them to
    /// the next* colors, and nextBased is also restored to the base layer when a stun ends.
    /// </summary>
    [Header("Sprite Colors")]
    [SerializeField] Color line;
    [SerializeField] Color based;
    [SerializeField] Color shadow;
    [SerializeField] Color nextLine;
    [SerializeField] Color nextBased;
    [SerializeField] Color nextShadow;

    [SerializeField] SpriteRenderer lineObj;
    [SerializeField] SpriteRenderer baseObj;
    [SerializeField] SpriteRenderer shadowObj;
    [Header("Animation Settings")]
    [SerializeField] float lineDuration;
    [SerializeField] float baseDuration;
    [SerializeField] float startDuration;
    /// <summary>
    /// Every move tween that uses these is speed based, so each value is world units per second,
    /// not a duration.
    /// </summary>
    [SerializeField] float horizontalMoveSpeed = 2f;
    [SerializeField] float randomMoveSpeed = 3f;
    [SerializeField] float loopMoveSpeed = 3.5f;
    [SerializeField] float chargeAttackSpeed = 40f;
    [SerializeField] float firstPositionSpeed = 5f;

    [SerializeField] Ease lineEase;
    [SerializeField] Ease baseEase;

    /// <summary>
    /// Viewport Y of the horizontal row and of the first position; MoveHorizontal rerolls it
    /// between minY and maxY.
    /// </summary>
    float yPos = 0.8f;


    [Header("Movement Settings")]
    [SerializeField] float maxY = 0.9f;
    [SerializeField] float minY = 0.6f;
    /// <summary>
    /// Bottom viewport Y of the area for random targets, loop points and path midpoints.
    /// </summary>
    private const float MIN_Y_RANDOM_VIEWPORT = 0.4f;
    /// <summary>
    /// Range for the delay before every non-Idle state and for the length of Idle.
    /// </summary>
    [SerializeField] float minWaitDuration = 0.5f;
    [SerializeField] float maxWaitDuration = 1.5f;

    [Header("Move Ease Settings")]
    [SerializeField] Ease horizontalMoveEase = Ease.InOutSine;
    [SerializeField] Ease chargeMoveEase = Ease.OutSine;
    [SerializeField] Ease randomMoveEase = Ease.OutSine;

    [Header("Path Settings")]
    [SerializeField, Range(0f, 1f)] float pathChance = 0.5f;
    [SerializeField] float pathCurveHeight = 2f;
    /// <summary>
    /// Any waypoint count above zero adds exactly one curved midpoint in MoveWithRandomPath.
    /// </summary>
    [SerializeField, Range(1, 4)] int minPathWaypoints = 1;
    [SerializeField, Range(1, 4)] int maxPathWaypoints = 1;

    /// <summary>
    /// Scale the shadow grows from and to during the intro.
    /// </summary>
    [SerializeField] Vector3 shadowSize;
    [SerializeField] Vector3 shadowNextSize;
    [SerializeField] GameObject shadowObjct;

    [SerializeField] HPSliderSet sliderSet;
    [SerializeField] ParticleSystem ps;
    /// <summary>
    /// True from the intro's start (or from leaving battle) until the intro drop completes; while
    /// it is true the battle observer will not start movement.
    /// </summary>
    bool first = false;
    /// <summary>
    /// Ends of the horizontal run, at viewport x 0.2 and 0.8 on the yPos row.
    /// </summary>
    Vector3 left;
    Vector3 right;
    /// <summary>
    /// The current movement tween, including the Idle timer; null means no movement is running,
    /// which the battle observer checks before starting.
    /// </summary>
    private Tween _moveSequence;
    /// <summary>
    /// Timer that delays a non-Idle state before its movement starts.
    /// </summary>
    private Tween _waitTween;
    private Sequence _introSequence;
    private Sequence endSeq;
    private GameAction action;
    private PlayerManager playerManager;
    private Vector3 currentHorizontalTarget;
    private Vector3 chargeTargetPosition;
    private Vector3 firstPositionTarget;

    [SerializeField] BossState bossState;

    public enum BossState
    {
        MoveHorizontal,
        Charge,
        Idle,
        firstPosition,
        MoveToRandomPosition,
        LoopMove
    }

    /// <summary>
    /// Pool that GetRandomNextState copies and removes states from.
    /// </summary>
    private List<BossState> allBossStates;

    void Start()
    {
        // OnEnable runs before Start and may already have fetched this.
        if (action == null)
        {
            action = SingletonMonoBehaviour<GameAction>.Instance;
        }
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        // Replaces the serialized reference with a child component; it may be null, which the
        // intro's completion checks.
        sliderSet = GetComponentInChildren<HPSliderSet>();
        allBossStates = new List<BossState> { BossState.MoveHorizontal, BossState.Charge, BossState.Idle, BossState.firstPosition, BossState.MoveToRandomPosition, BossState.LoopMove };
        InitializePositions();
        // Set directly rather than through SetState, so no tween starts yet.
        bossState = BossState.Idle;

        // Leaving battle stops all movement and sets first, so a later return to battle waits for
        // a new intro.
        this
          .ObserveEveryValueChanged(_ => playerManager.gameState.Value)
          .Where(state => state != PlayerManager.GameState.battle)
          .Subscribe(_ =>
          {
              _moveSequence?.Kill();
              _waitTween?.Kill();
              _moveSequence = null;
              _waitTween = null;
              first = true;
          })
          .AddTo(gameObject);

        // Only the movement tween follows speed changes; a pending _waitTween keeps the speed it
        // was created with.
        this
            .ObserveEveryValueChanged(_ => playerManager.gameSpeed)
            .Subscribe(speed =>
            {
                if (_moveSequence != null)
                {
                    _moveSequence.timeScale = speed;
                }
            })
            .AddTo(gameObject);

        // Each time the state becomes battle with the intro finished and nothing moving, a
        // one-shot watcher waits until gameSpeed is at least 1 and then sends the boss to its
        // first position.
        this
          .ObserveEveryValueChanged(_ => playerManager.gameState.Value)
          .Where(state => state == PlayerManager.GameState.battle)
          .Where(_ => !first && _moveSequence == null)
          .Subscribe(_ =>
          {
              playerManager
                  .ObserveEveryValueChanged((PlayerManager p) => p.gameSpeed)
                  .Where(speed => speed >= 1f)   // gameSpeed が 1 以上に達したら
                  .Take(1)                               // 最初の 1 回だけ
                  .Subscribe(__ =>
                  {
                      SetState(BossState.firstPosition);
                  })
                  .AddTo(gameObject);
          })
          .AddTo(gameObject);


        this
          .ObserveEveryValueChanged(_ => playerManager.gameState.Value)
          .Where(a => PlayerManager.GameState.battleStart == a)
          .Subscribe(_ =>
          {
              StartAnimation();
          })
          .AddTo(gameObject);

        // Stun changes only act during battle. Stunning stops movement. Unstunning from Idle picks
        // a fresh non-Idle state, and any other state restarts from its beginning after the usual
        // delay. The base layer fades to white while stunned and back to nextBased after.
        this
          .ObserveEveryValueChanged(_ => EnemyManager.Instance.stan.Value)
          .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
          .Subscribe(isStan =>
          {
              if (isStan)
              {
                  _moveSequence?.Kill();
                  _waitTween?.Kill();
                  _moveSequence = null;
                  _waitTween = null;
              }
              else if (bossState == BossState.Idle)
              {
                  TransitionToRandomState(BossState.Idle);
              }
              else
              {
                  SetState(bossState);
              }
              baseObj.DOColor(isStan?Color.white:nextBased, 0.5f);

          })
          .AddTo(gameObject);

        // Movement stops first; the defeat animation plays only when boss HP is 0 and gameOver is
        // true, and any other combination plays the retreat.
        this
            .ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => PlayerManager.GameState.battleEnd == a)
            .Subscribe(_ =>
            {
                _moveSequence?.Kill();
                _waitTween?.Kill();
                _moveSequence = null;
                _waitTween = null;
                if (EnemyManager.Instance.bossHP.Value == 0 && playerManager.gameOver.Value)
                {
                    EndAniamation();
                }
                else
                {
                    GameOverEndAniamation();
                }
            })
            .AddTo(gameObject);

        // Reaching result without gameOver also plays the defeat animation.
        this
            .ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(_ => !playerManager.gameOver.Value)
            .Where(a => PlayerManager.GameState.result == a)
            .Subscribe(_ =>
            {
                EndAniamation();
            })
            .AddTo(gameObject);

    }

    void InitializePositions()
    {
        UpdateTargetPositions();
    }

    /// <summary>
    /// z is forced to 0 so every target lies on the sprite plane whatever depth the camera returns.
    /// </summary>
    private Vector3 GetWorldPosFromViewport(Vector3 viewportPos)
    {
        Vector3 worldPos = action.playerInput.camera.ViewportToWorldPoint(viewportPos);
        worldPos.z = 0f;
        return worldPos;
    }

    /// <summary>
    /// With yPos 0.8, left is the world point at viewport (0.2, 0.8) and right the one at (0.8,
    /// 0.8).
    /// </summary>
    void UpdateTargetPositions()
    {
        float yPos2 = GetWorldPosFromViewport(new Vector3(0f, yPos, 0f)).y;
        left = GetWorldPosFromViewport(new Vector3(0.2f, 0f, 0f));
        left.y = yPos2;
        right = GetWorldPosFromViewport(new Vector3(0.8f, 0f, 0f));
        right.y = yPos2;
    }

    /// <summary>
    /// Records the state and kills both tweens, so only one movement chain runs at a time. A
    /// non-Idle state waits a random minWaitDuration..maxWaitDuration before moving; Idle starts at
    /// once because it is itself a wait.
    /// </summary>
    public void SetState(BossState newState)
    {
        bossState = newState;

        _moveSequence?.Kill();
        _moveSequence = null;
        _waitTween?.Kill();
        _waitTween = null;

        if (newState != BossState.Idle)
        {
            float delay = UnityEngine.Random.Range(minWaitDuration, maxWaitDuration);
            float speed = playerManager.gameSpeed;
            // Empty 0-to-1 tween used only as a timer; SetLink ties its life to this gameObject.
            _waitTween = DOTween.To(() => 0f, x => { }, 1f, delay)
                .SetUpdate(UpdateType.Normal)
                .SetLink(gameObject)
                .OnComplete(() =>
                {
                    ExecuteStateMovement(newState);
                });
            _waitTween.timeScale = speed;
        }
        else
        {
            ExecuteStateMovement(newState);
        }
    }

    /// <summary>
    /// Builds the tween for one state and stores it in _moveSequence. Every branch ends in
    /// OnComplete calling TransitionToRandomState, which keeps the chain going, and every branch
    /// copies the current gameSpeed into timeScale.
    /// </summary>
    private void ExecuteStateMovement(BossState newState)
    {
        float speed = playerManager.gameSpeed;
        // Movement area shared with MoveWithRandomPath: viewport x 0.1 to 0.9 and y
        // MIN_Y_RANDOM_VIEWPORT to maxY.
        float leftViewportX = 0.1f;
        float rightViewportX = 0.9f;
        float minYviewport = MIN_Y_RANDOM_VIEWPORT;
        float maxYviewport = maxY;

        float worldLeftX = GetWorldPosFromViewport(new Vector3(leftViewportX, 0f, 0f)).x;
        float worldRightX = GetWorldPosFromViewport(new Vector3(rightViewportX, 0f, 0f)).x;
        Vector3 bottomLeftViewport = GetWorldPosFromViewport(new Vector3(0f, minYviewport, 0f));
        Vector3 topRightViewport = GetWorldPosFromViewport(new Vector3(0f, maxYviewport, 0f));

        switch (newState)
        {
            case BossState.MoveToRandomPosition:
                Vector3 currentBossPos = this.transform.position;
                Vector3 currentBossViewport = action.playerInput.camera.WorldToViewportPoint(currentBossPos);

                float currentMinY = minYviewport;
                float currentMaxY = maxYviewport;

                // The Y band depends on the boss's current height. At viewport y 0.5 (below 0.65)
                // the target Y comes from max(0.4, 0.6) = 0.6 up to 0.9, so the boss rises. Above
                // 0.75 it comes from 0.4 up to min(0.9, 0.7) = 0.7, so it drops. Between those
                // heights the full 0.4 to 0.9 is used.
                if (currentBossViewport.y < 0.65f)
                {
                    currentMinY = Mathf.Max(minYviewport, 0.6f);
                    currentMaxY = maxYviewport;
                }
                else if (currentBossViewport.y > 0.75f)
                {
                    currentMinY = minYviewport;
                    currentMaxY = Mathf.Min(maxYviewport, 0.7f);
                }

                float currentMinYWorld = GetWorldPosFromViewport(new Vector3(0f, currentMinY, 0f)).y;
                float currentMaxYWorld = GetWorldPosFromViewport(new Vector3(0f, currentMaxY, 0f)).y;

                Vector3 nextRandomPosition = new Vector3(
                    UnityEngine.Random.Range(worldLeftX, worldRightX),
                    UnityEngine.Random.Range(currentMinYWorld, currentMaxYWorld),
                    0f
                );

                if (UnityEngine.Random.value < pathChance)
                {
                    _moveSequence = MoveWithRandomPath(
                        transform.position,
                        nextRandomPosition,
                        randomMoveSpeed,
                        randomMoveEase
                    ).OnComplete(() => TransitionToRandomState(BossState.MoveToRandomPosition));
                }
                else
                {
                    _moveSequence = transform.DOMove(nextRandomPosition, randomMoveSpeed)
                        .SetSpeedBased(true)
                        .SetEase(randomMoveEase)
                        .SetUpdate(UpdateType.Normal)
                        .SetLink(gameObject)
                        .OnComplete(() => TransitionToRandomState(BossState.MoveToRandomPosition));
                }

                _moveSequence.timeScale = speed;
                break;

            // Catmull-Rom loop through top center, lower left and lower right and back to the
            // start point, so the loop ends where it began.
            case BossState.LoopMove:
                Vector3 startingposition = this.transform.position;
                List<Vector3> pathPoints = new List<Vector3>
                {
                    GetWorldPosFromViewport(new Vector3(0.5f, maxYviewport, 0f)),
                    GetWorldPosFromViewport(new Vector3(0.2f, minYviewport, 0f)),
                    GetWorldPosFromViewport(new Vector3(0.8f, minYviewport, 0f)),
                    startingposition
                };

                // Up to ±0.5 world units of jitter: vertical on the top point, horizontal on the
                // two lower points.
                float randomOffset = 0.5f;
                pathPoints[0] = new Vector3(
                    pathPoints[0].x,
                    pathPoints[0].y + UnityEngine.Random.Range(-randomOffset, randomOffset),
                    0f
                );
                pathPoints[1] = new Vector3(
                    pathPoints[1].x + UnityEngine.Random.Range(-randomOffset, randomOffset),
                    pathPoints[1].y,
                    0f
                );
                pathPoints[2] = new Vector3(
                    pathPoints[2].x + UnityEngine.Random.Range(-randomOffset, randomOffset),
                    pathPoints[2].y,
                    0f
                );

                // The last argument is the path resolution, meaning the samples per segment used
                // to build the curve.
                _moveSequence = transform.DOPath(pathPoints.ToArray(), loopMoveSpeed, PathType.CatmullRom, PathMode.Full3D, 10)
                    .SetSpeedBased(true)
                    .SetEase(Ease.Linear)
                    .SetUpdate(UpdateType.Normal)
                    .SetLink(gameObject)
                    .OnComplete(() => TransitionToRandomState(BossState.LoopMove));
                _moveSequence.timeScale = speed;
                break;

            // Aims at the player's position, clamped to viewport x 0.1 to 0.9 and y 0.2 to maxY,
            // so a charge can go lower than other states' 0.4 floor; leftViewportX and
            // rightViewportX are reused here to hold world X values.
            case BossState.Charge:
                Vector3 targetWorldPosition = SingletonMonoBehaviour<PlayerManager>.Instance.playerPosition.Value;
                targetWorldPosition.z = 0f;

                float minYWorld = GetWorldPosFromViewport(new Vector3(0f, 0.2f, 0f)).y;
                float maxYWorld = GetWorldPosFromViewport(new Vector3(0f, maxY, 0f)).y;
                leftViewportX = GetWorldPosFromViewport(new Vector3(0.1f, 0f, 0f)).x;
                rightViewportX = GetWorldPosFromViewport(new Vector3(0.9f, 0f, 0f)).x;

                targetWorldPosition.y = Mathf.Clamp(targetWorldPosition.y, minYWorld, maxYWorld);
                targetWorldPosition.x = Mathf.Clamp(targetWorldPosition.x, leftViewportX, rightViewportX);

                // A completed charge is always followed by firstPosition.
                chargeTargetPosition = targetWorldPosition;

                if (UnityEngine.Random.value < pathChance)
                {
                    _moveSequence = MoveWithRandomPath(
                        transform.position,
                        chargeTargetPosition,
                        chargeAttackSpeed,
                        chargeMoveEase
                    ).OnComplete(() => TransitionToRandomState(BossState.Charge));
                }
                else
                {
                    _moveSequence = transform.DOMove(chargeTargetPosition, chargeAttackSpeed)
                        .SetSpeedBased(true)
                        .SetEase(chargeMoveEase)
                        .SetUpdate(UpdateType.Normal)
                        .SetLink(gameObject)
                        .OnComplete(() => TransitionToRandomState(BossState.Charge));
                }
                _moveSequence.timeScale = speed;
                break;

            // Goes back to viewport (0.5, yPos), the same point the intro drops to unless
            // MoveHorizontal has changed yPos.
            case BossState.firstPosition:
                firstPositionTarget = GetWorldPosFromViewport(new Vector3(0.5f, yPos, 0f));
                _moveSequence = transform.DOMove(firstPositionTarget, firstPositionSpeed)
                    .SetSpeedBased(true)
                    .SetEase(Ease.OutSine)
                    .SetUpdate(UpdateType.Normal)
                    .SetLink(gameObject)
                    .OnComplete(() => TransitionToRandomState(BossState.firstPosition));
                _moveSequence.timeScale = speed;
                break;

            // Picks a new row height and heads for the side opposite the boss: a boss left of the
            // midpoint of left and right goes to right, otherwise to left.
            case BossState.MoveHorizontal:
                yPos = UnityEngine.Random.Range(minY, maxY);
                UpdateTargetPositions();
                float middleXPosition = (left.x + right.x) / 2;
                Vector3 startPos = transform.position;

                if (transform.position.x < middleXPosition)
                    currentHorizontalTarget = right;
                else
                    currentHorizontalTarget = left;

                // Speeds of 0.01 or less fall back to 1 unit per second.
                float moveSpeedToUse = horizontalMoveSpeed > 0.01f ? horizontalMoveSpeed : 1f;

                if (UnityEngine.Random.value < pathChance)
                {
                    _moveSequence = MoveWithRandomPath(startPos, currentHorizontalTarget, moveSpeedToUse, horizontalMoveEase)
                     .OnComplete(() => TransitionToRandomState(BossState.MoveHorizontal));
                }
                else
                {
                    _moveSequence = transform.DOMove(currentHorizontalTarget, moveSpeedToUse)
                        .SetSpeedBased(true)
                        .SetEase(horizontalMoveEase)
                        .SetUpdate(UpdateType.Normal)
                        .SetLink(gameObject)
                        .OnComplete(() => TransitionToRandomState(BossState.MoveHorizontal));
                }
                _moveSequence.timeScale = speed;
                break;

            // The timer goes into _moveSequence, so stun and state changes kill it and the speed
            // observer scales it.
            case BossState.Idle:
                float waitDuration = UnityEngine.Random.Range(minWaitDuration, maxWaitDuration);
                _moveSequence = DOTween.To(() => 0f, x => { }, 1f, waitDuration)
                    .SetUpdate(UpdateType.Normal)
                    .SetLink(gameObject)
                    .OnComplete(() =>
                    {
                        TransitionToRandomState(BossState.Idle);
                    });
                _moveSequence.timeScale = speed;
                break;
        }
    }

    void TransitionToRandomState(BossState completedState)
    {
        BossState nextState = GetRandomNextState(completedState);
        SetState(nextState);
    }

    /// <summary>
    /// Charge always leads to firstPosition. Otherwise the completed state is removed from a copy
    /// of the pool, so no state runs twice in a row; after Idle, for example, one of the other five
    /// is picked uniformly.
    /// </summary>
    BossState GetRandomNextState(BossState completedState)
    {
        if (completedState == BossState.Charge)
        {
            return BossState.firstPosition;
        }

        List<BossState> availableStates = new List<BossState>(allBossStates);
        availableStates.Remove(completedState);

        if (completedState == BossState.Idle)
        {
            availableStates.Remove(BossState.Idle);
        }
        if (completedState == BossState.firstPosition)
        {
            availableStates.Remove(BossState.firstPosition);
        }
        if (completedState == BossState.LoopMove)
        {
            availableStates.Remove(BossState.LoopMove);
        }
        if(completedState == BossState.MoveHorizontal)
        {
            availableStates.Remove(BossState.MoveHorizontal);
        }

        if (availableStates.Count == 0)
        {
            return BossState.MoveToRandomPosition;
        }

        return availableStates[UnityEngine.Random.Range(0, availableStates.Count)];
    }

    /// <summary>
    /// Path is start, then an optional bent midpoint, then the end added twice. The midpoint moves
    /// sideways by up to ±distance/2 (curveFactor × 5) and vertically by up to ±pathCurveHeight,
    /// then is clamped to the movement area. A distance of 8 gives curveFactor 0.8 and a sideways
    /// range of ±4. The start and end points are not clamped.
    /// </summary>
    Tween MoveWithRandomPath(Vector3 startPos, Vector3 endPos, float speed, Ease ease, bool isSpeedBased = true)
    {
        // The int Range upper bound is exclusive, so the +1 makes maxPathWaypoints reachable.
        int randomWaypoints = UnityEngine.Random.Range(minPathWaypoints, maxPathWaypoints + 1);
        List<Vector3> pathPoints = new List<Vector3>();

        float leftMoveViewportX = 0.1f;
        float rightMoveViewportX = 0.9f;
        float minYMoveViewport = MIN_Y_RANDOM_VIEWPORT;
        float maxYMoveViewport = maxY;

        float worldLeftX = GetWorldPosFromViewport(new Vector3(leftMoveViewportX, 0f, 0f)).x;
        float worldRightX = GetWorldPosFromViewport(new Vector3(rightMoveViewportX, 0f, 0f)).x;
        float worldBottomY = GetWorldPosFromViewport(new Vector3(0f, minYMoveViewport, 0f)).y;
        float worldTopY = GetWorldPosFromViewport(new Vector3(0f, maxYMoveViewport, 0f)).y;

        pathPoints.Add(startPos);

        if (randomWaypoints > 0)
        {
            Vector3 midPoint = Vector3.Lerp(startPos, endPos, 0.5f);
            float distance = Vector3.Distance(startPos, endPos);

            float curveFactor = (distance / 10f);
            float randomCurveHorizontal = UnityEngine.Random.Range(-1f, 1f) * curveFactor * 5f;
            float randomCurveVertical = pathCurveHeight * UnityEngine.Random.Range(-1f, 1f);

            midPoint.x += randomCurveHorizontal;
            midPoint.y += randomCurveVertical;

            midPoint.x = Mathf.Clamp(midPoint.x, worldLeftX, worldRightX);
            midPoint.y = Mathf.Clamp(midPoint.y, worldBottomY, worldTopY);

            pathPoints.Add(midPoint);
        }

        pathPoints.Add(endPos);

        //　終点の数を調整するとスピードが上がりやすくなる
        pathPoints.Add(endPos);

        // SetOptions(false, …) keeps the path open, and isSpeedBased defaults to true, so speed is
        // units per second.
        return transform.DOPath(pathPoints.ToArray(), speed, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetOptions(false, AxisConstraint.None, AxisConstraint.None)
            .SetSpeedBased(isSpeedBased)
            .SetEase(ease)
            .SetUpdate(UpdateType.Normal)
            .SetLink(gameObject);
    }

    /// <summary>
    /// Parks the boss above the screen at viewport y 1.5 so the intro can drop it in; action is
    /// fetched here because this runs before Start.
    /// </summary>
    void OnEnable()
    {
        if (action == null)
        {
            action = SingletonMonoBehaviour<GameAction>.Instance;
        }
        transform.position = action.playerInput.camera.ViewportToWorldPoint(new Vector3(0.5f, 1.5f, 0f));
    }

    /// <summary>
    /// Resets the layer colors and sets first, then gives EnemyManager the landing point. The intro
    /// drops the boss from viewport y 1.5 to (0.5, yPos) with an overshoot while the shadow grows
    /// and the colors change. The drop's completion enables the HP slider and clears first, which
    /// lets the battle observer start movement.
    /// </summary>
    public void StartAnimation()
    {
        lineObj.color = line;
        baseObj.color = based;
        shadowObj.color = shadow;
        first = true;
        Vector3 attackViewportBuffer = action.playerInput.camera.ViewportToWorldPoint(new Vector3(0.5f, 1.5f, 0f));
        Vector3 attackViewportChange = GetWorldPosFromViewport(new Vector3(0.5f, yPos, 0f));
        SingletonMonoBehaviour<EnemyManager>.Instance.onePosition = attackViewportChange;

        // Kills any earlier intro so a repeated battleStart cannot stack two drops.
        _introSequence?.Kill();
        _introSequence = DOTween.Sequence();

        _introSequence.Append(transform.DOMove(attackViewportChange, startDuration).From(attackViewportBuffer)
            .SetEase(Ease.OutBack).OnComplete(()=>
            {
                if (sliderSet != null)
                {
                    sliderSet.enabled = true;
                }
                first = false;
            }))
            .Join(shadowObjct.transform.DOScale(shadowNextSize, startDuration).From(shadowSize)
            .SetEase(Ease.OutBack))
        .Join(lineObj.DOColor(nextLine, lineDuration).SetEase(lineEase))
        .Join(baseObj.DOColor(nextBased, baseDuration).SetEase(baseEase).SetDelay(0.5f))
        .Join(shadowObj.DOColor(nextShadow, baseDuration).SetEase(baseEase));

    }

    /// <summary>
    /// Starts the particles looping, shakes the boss for 3 seconds and fades all three layers out
    /// over 1.5 seconds. When the shadow fade ends, looping is turned off through the captured main
    /// module, so the system stops starting new cycles.
    /// </summary>
    public void EndAniamation()
    {
        ps.Play();
        var main = ps.main;
        main.loop = true;
        endSeq?.Kill();
        endSeq = DOTween.Sequence();
        endSeq.Append(transform.DOShakePosition(3f, 0.5f, 20, 1).SetEase(Ease.Linear))
            .Join(lineObj.DOFade(0f, 1.5f).SetEase(lineEase))
            .Join(baseObj.DOFade(0f, 1.5f).SetEase(baseEase))
            .Join(shadowObj.DOFade(0f, 1.5f).SetEase(baseEase)
            .OnComplete(() =>
            {
                main.loop = false;
            }));
    }

    /// <summary>
    /// Moves the boss back above the screen and, once it arrives, sets bossAnima on the player
    /// manager.
    /// </summary>
    public void GameOverEndAniamation()
    {
        Vector3 attackViewportBuffer = action.playerInput.camera.ViewportToWorldPoint(new Vector3(0.5f, 1.5f, 0f));
        transform.DOMove(attackViewportBuffer, startDuration)
            .OnComplete(() =>
            {
                playerManager.bossAnima = true;
            });
    }

    /// <summary>
    /// Kills every stored tween so none runs callbacks on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        _moveSequence?.Kill();
        _waitTween?.Kill();
        _introSequence?.Kill();
        endSeq?.Kill();
    }

}
