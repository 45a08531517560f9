/*
 * Animates the over-drive effect object. When PlayerManager.OverDrive turns on, it enables the
 * shield, rotation and a wide collider, rises, starts particles and flies above the screen, then
 * refills ODTimer. When OverDrive turns off, these settings are reversed. While OD runs in battle,
 * an update stream shrinks the radius and collider as time runs out. At battleEnd, tweens are
 * completed and killed.
 */
using System;
using KanKikuchi.AudioManager;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class ODAction : MonoBehaviour
{
    PlayerManager playerManager;
    GameAction action;
    EnemyManager enemyManager;

    //時間経過で減っていく　
    [SerializeField] private ParticleSystem ps;
    [SerializeField] private Vector2 pos;
    [SerializeField] private Vector2 startpos;
    [SerializeField] private Vector2 boxDis;
    [SerializeField] private Vector2 boxDisClose;
    [SerializeField] private float openD;
    [SerializeField] private float closeD;
    [SerializeField] private float PSdistance;
    [SerializeField] private float PsDistanceClose;
    [SerializeField] private Ease openEase;
    [SerializeField] private Ease closeEase;
    [SerializeField] private ObjectRotRock objectRot;
    [SerializeField] private GameObject shield;
    [SerializeField] private BoxCollider2D hitCollider;

    private Sequence sequence;
    [SerializeField] private List<TrailRenderer> trails;

    // Start is called before the first frame update
    void Start()
    {

        action = SingletonMonoBehaviour<GameAction>.Instance;
        var camera = action.playerInput.camera;

        // Viewport y 1.2 is above the top edge and -1 is a full screen height below the bottom;
        // only the y values are used.
        var max = camera.ViewportToWorldPoint(new Vector2(0.5f,1.2f));
        var min = camera.ViewportToWorldPoint(new Vector2(0.5f,-1f));

        this.playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        this.enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        // ShapeModule is a handle onto the particle system, so later radius changes affect the
        // live emitter.
        var shape = this.ps.shape;

        //ゲーム終了時に再生中のすべてのtweenを停止
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
                .Where(a => a == PlayerManager.GameState.battleEnd)
                .Subscribe(_ =>
                {
                    // Passing true completes each tween before killing it, so OnComplete callbacks
                    // run. Tweens whose id or target is this GameObject are excluded.
                    DOTween.KillAll(true,this.gameObject);
                }).AddTo(this.gameObject);

        //ODが実行されたとき
        this.playerManager.OverDrive
                .ObserveEveryValueChanged(a => a.Value)
                .Subscribe(a =>
                {
                    if(a)
                    {
                        SEManager.Instance.Play("SE/AddCounterCustam",0.7f);
                        sequence = DOTween.Sequence();
                        shape.radius = PSdistance;
                        this.objectRot.enabled = true;
                        this.shield.SetActive(true);
                        startpos = this.playerManager.playerPosition.Value;
                        //boxColliderのサイズを変更
                        this.hitCollider.size = boxDis;
                        // The particles start only after this first rise finishes, and the shield
                        // follows the object on each sequence update.
                        sequence.Append(this.transform.DOLocalMoveY(pos.y,openD).SetEase(openEase).SetUpdate(true).OnComplete(() =>
                        {
                            ps.Play();
                        }))
                        .AppendInterval(0.05f)
                        .Append(this.transform.DOMoveY(max.y,openD).SetEase(Ease.OutSine).SetUpdate(true))
                        .OnComplete(() =>{

                            foreach (var trail in trails)
                            {
                                trail.emitting = false; //TrailRendererのEmittingをfalseに設定
                            }

                            // Refills ODTimer half a second after the flight, ignoring timeScale.
                            // A full timer lets the shrinking stream below start at full size.
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                 this.playerManager.ODTimer.Value = this.playerManager.ODTime.Value;
                            }, true);
                        })
                        .OnUpdate(() =>{
                            this.shield.transform.position = this.transform.position;
                        });
                    }
                    else
                    {
                        foreach (var trail in trails)
                        {
                            trail.emitting = true; //TrailRendererのEmittingをtrueに設定
                        }
                        shape.radius = PsDistanceClose; 
                        this.shield.SetActive(false);
                        ps.Stop();
                        this.objectRot.enabled = false;
                        // Tweens back to local zero, starting from a From value built from min.y
                        // below the screen, while the shield tracks the object.
                        this.transform.DOLocalMove(Vector2.zero,closeD).SetEase(closeEase).SetUpdate(true)
                        .OnUpdate(() =>{
                            this.shield.transform.position = this.transform.position;
                        })
                        .From(min.y, true, false);
                    }
                }).AddTo(this.gameObject);

                //OD中は残り時間に応じて当たり判定と範囲を縮める
        this.UpdateAsObservable()
                .Where(_ => this.playerManager.OverDrive.Value)
                .Where(_ => this.playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => 0 < playerManager.ODTimer.Value)
                .Subscribe(_ => {
                    // b goes from 0 with a full timer to 1 at zero. For example, ODTime 10 and
                    // ODTimer 7.5 give b 0.25, so the radius and collider are a quarter of the way
                    // from open to close.
                    var b = Mathf.InverseLerp(playerManager.ODTime.Value,0,playerManager.ODTimer.Value);
                    var r = Mathf.Lerp(this.PSdistance,this.PsDistanceClose,b);
                    this.hitCollider.size = Vector2.Lerp(this.boxDis,this.boxDisClose,b); 
                    // Rewrites the position each frame, with x under the player and y at min.y.
                    this.transform.position = new Vector2(this.playerManager.playerPosition.Value.x,min.y);
                    shape.radius = r;
                }).AddTo(this.gameObject);
    }
}
