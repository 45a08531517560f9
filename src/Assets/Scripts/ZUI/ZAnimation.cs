/*
 * Plays an intro animation whenever PlayerManager's game state becomes title, including on the
 * first check if it is already title. A sound plays, the rect slides from StartPos to SetPostion
 * while spinning, and TitleObj is switched on when the whole sequence ends. Start reads
 * PlayerManager.Instance, so that instance must exist by then.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using KanKikuchi.AudioManager;

public class ZAnimation : MonoBehaviour
{
    private Sequence sequence;
    [SerializeField] private Vector3 StartPos;
    [SerializeField] private Vector3 SetPostion;
    [SerializeField] private Vector3 startRotate;
    [SerializeField] private Vector3 setRotate;
    [SerializeField] private float MoveDuration;
    [SerializeField] private float RotDuration;
    [SerializeField] private Ease ease;
    [SerializeField] private RectTransform rect;

    //外からつける

    [SerializeField] private int loopCount;
    [SerializeField] private GameObject TitleObj;

    PlayerManager playerManager;

    void Start()
    {
        playerManager = PlayerManager.Instance;
        playerManager.gameState.ObserveEveryValueChanged(a => a.Value).Where(a => a == PlayerManager.GameState.title).Subscribe(_ =>
        {
            PlayAnimation();
        }).AddTo(this.gameObject);
    }

    private void OnEnable()
    {

    }

    public void PlayAnimation()
    {
        SEManager.Instance.Play("SE/MusMus-JGL-023", 0.3f, 0, 1f);
        sequence = DOTween.Sequence();
        sequence.Append(rect.DOAnchorPos(SetPostion, MoveDuration).From(StartPos, true).SetEase(ease));
        // The spin adds setRotate every one-second loop, so with loopCount 3 it turns by three
        // times setRotate. OnComplete belongs to the sequence and fires after the longer of the
        // slide and all spin loops.
        sequence.Join(rect.DOLocalRotate(setRotate, 1f, RotateMode.FastBeyond360).SetEase(ease).SetLoops(loopCount, LoopType.Incremental).SetRelative(true)).OnComplete(() =>
        {
            if (TitleObj != null)
            {
                TitleObj.SetActive(true);
            }
        });
    }
}
