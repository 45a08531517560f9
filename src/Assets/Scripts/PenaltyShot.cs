/*
 * Plays a projectile flying in from a random screen corner in response to player events. Start
 * places the object at the bottom-left corner and subscribes three watchers to PlayerManager
 * values. When missGird turns true during battle, the shot flies to the player and applies a time
 * penalty as it starts. When shieldAction turns true, the shot stops short of the player at
 * justParryDistanceMax. Leaving battle, or disabling the object, kills the running tweens.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class PenaltyShot : MonoBehaviour {

    private PlayerManager playerManager;
    private GameAction action;

    [SerializeField] private float duration;
    [SerializeField] TrailRenderer trail;
    [SerializeField] private ParticleSystem ps;
    Tween MoveShotAnima;
    Tween MoveAnima2;
    void Start()
    {
        action = SingletonMonoBehaviour<GameAction>.Instance;
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        Vector2 screenPos = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0, 0));
        transform.position = screenPos;


        //ゲームが終了したらキャンセル
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a != PlayerManager.GameState.battle)
            .Subscribe(_ => {

                // The fields keep references to killed tweens, and Kill on an already killed tween
                // has no further effect.
                if (MoveShotAnima != null) {
                    MoveShotAnima.Kill();
                }
                if (MoveAnima2 != null) {
                    MoveAnima2.Kill();
                }

            }).AddTo(gameObject);

        //みすった時
        this.ObserveEveryValueChanged(_ => playerManager.missGird.Value)
           .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
           .Where(a => a)
           .Subscribe(_ => {

               // Integer Random.Range excludes its maximum, so x and y are each 0 or 1, which
               // picks one of the four view corners.
               var x = UnityEngine.Random.Range(0, 2);
               var y = UnityEngine.Random.Range(0, 2);
               Vector2 toPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(x, y));

               // This is the angle from the corner to the player, so the shot's local x axis faces
               // its path.
               var angle = GetAim(toPosition, playerManager.playerPosition.Value);
               transform.eulerAngles = new Vector3(0, 0, angle);
               // From starts the tween at the corner, and it ends at the player position read at
               // this moment. It does not follow later movement.
               MoveShotAnima = transform.DOMove(playerManager.playerPosition.Value, duration)
                  .SetEase(Ease.Linear)
                  .From((Vector3)toPosition)
                  .OnPlay(() => {

                      ps.Play();

                      // The penalty is applied in OnPlay, once when the tween starts. The clamp
                      // only stops negatives. For example, a limitTimer of 15 drops to -5 and is
                      // clamped to 0.
                      playerManager.limitTimer.Value -= 20f;
                      playerManager.hitMinusCount.Value += 20f;
                      playerManager.limitTimer.Value = Mathf.Clamp(playerManager.limitTimer.Value, 0f, playerManager.limitTimer.Value);
                      SingletonMonoBehaviour<SEManager>.Instance.Play("SE/ShotGunFire", 0.8f);
                      playerManager.gameSpeed = 1f;
                      // Resetting missGird to false lets the next miss register as a value change.
                      playerManager.missGird.Value = false;
                      playerManager.lockOn.Value = false;
                    
                  })
                  .OnComplete(() => {
                      trail.Clear();
                  });
           }).AddTo(gameObject);

        //シールドを使った場合
        this.ObserveEveryValueChanged(_ => playerManager.shieldAction.Value)
           .Where(a => a)
           .Subscribe(_ => {
               var x = UnityEngine.Random.Range(0, 2);
               var y = UnityEngine.Random.Range(0, 2);
               // Trail emission is switched on only on this shield path.
               trail.emitting = true;

               Vector2 toPosition = action.playerInput.camera.ViewportToWorldPoint(new Vector2(x, y));

               var angle = GetAim(toPosition, playerManager.playerPosition.Value);
               transform.eulerAngles = new Vector3(0, 0, angle);

               // This is the direction from the player toward the corner. The target is
               // justParryDistanceMax from the player along it, on the corner side.
               var toVec = GetAim(playerManager.playerPosition.Value, toPosition);
               var target = SetRandamTargetPos(playerManager.playerPosition.Value, playerManager.justParryDistanceMax, toVec);

               MoveShotAnima = transform.DOMove(target, duration)
                  .SetEase(Ease.Linear)
                  .From((Vector3)toPosition)
                  .OnPlay(() => {
                      ps.Play();
                  })
                  .OnComplete(() => {
                      trail.Clear();
                  });
           }).AddTo(gameObject);
    }

    /// <summary>
    /// No randomness is involved here. The result is pos moved distance units at the given angle in
    /// degrees. For example, (0,0), distance 2 and angle 90 give (0,2).
    /// </summary>
    public Vector3 SetRandamTargetPos(Vector2 pos, float distance, float angle) {

        pos.x += distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        pos.y += distance * Mathf.Sin(angle * Mathf.Deg2Rad);
        return pos;
    }

    /// <summary>
    /// Returns degrees in the range -180 to 180 measured from from to to. For example, (0,0) to
    /// (1,1) gives 45.
    /// </summary>
    public float GetAim(Vector2 from, Vector2 to) {
        var dx = to.x - from.x;
        return Mathf.Atan2(to.y - from.y, dx) * Mathf.Rad2Deg;
    }

    private void OnDisable() {
        if (MoveShotAnima != null) {
            MoveShotAnima.Kill();
        }
        if (MoveAnima2 != null) {
            MoveAnima2.Kill();
        }
    }
}
