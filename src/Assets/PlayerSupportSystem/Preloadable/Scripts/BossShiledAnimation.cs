/*
 * Plays a shield burst each time EnemyManager's stan flag is seen as true. Start hides the sprite,
 * gets the EnemyManager singleton and checks stan every frame through ObserveEveryValueChanged.
 * Only true values pass, and each one shows the sprite and calls ShieldAnimation. That method
 * plays a sound and runs one DOTween sequence in which scale, colour and a mask fade play
 * together, and the fade hides the sprite again when it ends.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;

public class BossShiledAnimation : MonoBehaviour
{
    #region SerializeField
    // 持続時間
    [SerializeField]
    private float duration;

    // アニメーション先のサイズ
    [SerializeField]
    private Vector2 size;

    // アニメーションの基準サイズ
    [SerializeField]
    private Vector2 baseSize;

    // アニメーション先の色
    [SerializeField]
    private Color color;

    // アニメーションの基準色
    [SerializeField]
    private Color baseColor;

    // アニメーションのイージング
    [SerializeField]
    private Ease ease;
    #endregion

    /// <summary>
    /// Each ShieldAnimation call assigns a new sequence here, so this field holds only the latest
    /// one.
    /// </summary>
    Sequence sequence;

    [SerializeField]
    private ParticleSystem ps;

    private EnemyManager enemyManager;
    // アニメーションを行うスプライトレンダラー
    [SerializeField]
    private SpriteRenderer sprite;
    [SerializeField]
    private SpriteMask spriteMask;

    private void Start()
    {

        sprite.enabled = false;

        enemyManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance;

        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
    .Where(a => a)
    .Subscribe(_ =>
    {
        sprite.enabled = true;
        ShieldAnimation();
    }).AddTo(gameObject);

        
    }


    public void ShieldAnimation()
    {
        // The tween's getter and setter move this local from 1 to 0, and each update copies it
        // into alphaCutoff.
        var rate = 1.0f;
        spriteMask.alphaCutoff = 1;

        sequence = DOTween.Sequence();

        KanKikuchi.AudioManager.SingletonMonoBehaviour<KanKikuchi.AudioManager.SEManager>.Instance.Play("SE/Unuse/Multimedia Internet CD-Rom Flash Blast 21", 1f, 0f, 1f, false, null);
        // Append starts the scale tween and both Joins run alongside it. With true, From jumps to
        // baseSize and baseColor at once, so every burst starts from the same look.
        sequence
            .Append(transform.DOScale(size, duration).From(baseSize, true).SetEase(ease))
            .Join(sprite.DOColor(color, duration).From(baseColor, true))
            .Join(
                DOTween.To(() => rate, x => rate = x, 0, duration)
                    .OnUpdate(() => spriteMask.alphaCutoff = rate)
                    .OnComplete(() => sprite.enabled = false)
                    .SetDelay(0.1f)
                    .OnStart(() => { ps.Play(); })
            );
    }
}
