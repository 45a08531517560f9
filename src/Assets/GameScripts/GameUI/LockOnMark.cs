/*
 * Moves a lock-on marker sprite in response to PlayerManager state, using UniRx observers set up
 * in Start. During a battle, a gameSpeed below 1 shows the mark and places it between the player
 * and a random start point. setsunaOn starts a shake whose completion plays a sound and raises
 * fireCountDown, and lockOn turns the mark red. Several state changes hide the object, and
 * OnDisable then resets it and picks a new start point for the next showing.
 */
using System;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UnityEngine;
using UniRx;
public class LockOnMark : MonoBehaviour
{
    private PlayerManager playerManager;
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] Vector2 start;
    [SerializeField] Vector2 startDistance;
    private Sequence sequence;
    private Tweener tween;
    public float shufflePower;

    //プレイヤーの位置変更に合わせて変更
    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        // Chosen here and again in each OnDisable; the Lerp below reads it.
        start = SetStartPos(playerManager.playerPosition.Value);

        this.ObserveEveryValueChanged(_ => playerManager.gameSpeed)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a =>a != 1)
            .Subscribe(a =>{
                gameObject.SetActive(true);
                // gameSpeed is the Lerp factor, clamped to 0..1: at 0 the mark sits on the player,
                // at 0.5 it is halfway to start. A gameSpeed of exactly 1 is filtered out above
                // and hides the mark instead.
                transform.position = Vector2.Lerp(playerManager.playerPosition.Value,start,a);
                    
            }).AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battle)
            .Subscribe(_ => {
                gameObject.SetActive(false);
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart || a == PlayerManager.GameState.battleEnd)
            .Subscribe(_ =>{
                if(tween != null) tween.Kill();
                gameObject.SetActive(false);
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.setsunaOn.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value== PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                //再生中のアニメーションを止める
                if(tween != null) tween.Kill();
                // setTimer sets the shake length, so the lock completes when that time runs out.
                LockOnAnimation(playerManager.setTimer.Value);
                return;
            })
            .AddTo(this.gameObject);
        this.ObserveEveryValueChanged(_ => playerManager.lockOn.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                // A zero duration applies the colour at once, so the ease has no effect; OnDisable
                // sets it back to white.
                sprite.DOColor(Color.red,0).SetEase(Ease.InSine);
                return;
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.gameSpeed)
            .Where(a => a == 1f)
            .Skip(1)
            .Subscribe(_ =>{
                gameObject.SetActive(false);
            }).AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.lockOn.Value)
            .Where(a => !a)
            .Subscribe(_ =>{
                gameObject.SetActive(false);
            }).AddTo(this.gameObject);

    }

    //LockOn時のアニメーション
    public void LockOnAnimation(float duration = 3)
    {
        // Only a shake that runs to its end plays the sound and sets fireCountDown, because Kill
        // without completing skips OnComplete.
        tween = transform.DOShakePosition(duration,shufflePower,3,5f,false,true).SetEase(Ease.OutSine).OnComplete(() => {
            SEManager.Instance.Play("SE/Lockpipipi",0.5f);
            playerManager.fireCountDown.Value = true;
            return;
            });

    }
    public void LockComp()
    {

    }
    private void OnDisable()
    {
        sprite.color = Color.white;
        if(tween != null) tween.Kill();
        start = SetStartPos(playerManager.playerPosition.Value);
    }



    /// <summary>
    /// 引数の座標情報に基づき、lockonの開始位置を決定するメソッド
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public Vector2 SetStartPos(Vector2 pos){
        // The integer Range excludes 360, so the angle is a whole degree from 0 to 359. With
        // startDistance (2,1) and 90 degrees, the result is pos plus about (0,1), a point on an
        // ellipse.
        var random = UnityEngine.Random.Range(0,360);
        var x = pos.x + startDistance.x * Mathf.Cos(random * Mathf.Deg2Rad);
        var y = pos.y + startDistance.y * Mathf.Sin(random * Mathf.Deg2Rad);
        pos = new Vector2(x,y);
        return pos;
    }
}
