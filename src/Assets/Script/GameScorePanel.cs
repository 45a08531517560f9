/*
 * Drives the high-score panel on the start selector, showing stored run statistics for one
 * difficulty level at a time. Move input steps the level while the panel is open, and each level
 * change reloads that level's saved JSON runs from ES3, aggregates them into userData and writes
 * the text fields. Changes to scoreOpen, set through SetIsActive or cleared by the parry button,
 * are mirrored into PlayerManager.gameScore. Opening slides the panel in and rolls the rank text;
 * closing slides it out and deactivates the object.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using KanKikuchi.AudioManager;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

public class GameScorePanel : MonoBehaviour
{
    [SerializeField] private EventSystem eventSystem;           // フォーカス移動対象
    [SerializeField] GameObject obj;
    /// <summary>
    /// Open state of the panel; every change of it is picked up by the watcher in Start, which runs
    /// the slide-in or slide-out.
    /// </summary>
    [SerializeField] bool scoreOpen;
    /// <summary>
    /// Level whose data is shown; it is used as the ES3 key via ToString and is stepped by
    /// SetScore.
    /// </summary>
    [SerializeField] PlayerManager.Gamelevel level;
    GameAction action;


    List<UserData> userDataList;
    /// <summary>
    /// Aggregate of all loaded runs for the current level, rebuilt by UserDataSetter and reused by
    /// the roll's final rank.
    /// </summary>
    UserData userData;

    #region　UI

    [SerializeField] TextMeshProUGUI nando;
    [SerializeField] TextMeshProUGUI bestTime;
    [SerializeField] TextMeshProUGUI heikinTime;
    [SerializeField] TextMeshProUGUI parryFast;
    [SerializeField] TextMeshProUGUI parryHeikin;
    [SerializeField] TextMeshProUGUI parrySuccesPer;
    [SerializeField] TextMeshProUGUI hitPer;
    [SerializeField] TextMeshProUGUI takeDown;
    [SerializeField] TextMeshProUGUI scoreRankB;
    [SerializeField] TextMeshProUGUI scoreRankM;
    [SerializeField] TextMeshProUGUI scoreRankT;
    /// <summary>
    /// Slide and roll tween currently running, kept so a new open or close can kill it first.
    /// </summary>
    Sequence sequence;
    [SerializeField] RectTransform rectTransform;
    [SerializeField] AnimationCurve ease;
    /// <summary>
    /// Fraction of the roll's progress during which the rank is fully random before it starts
    /// settling.
    /// </summary>
    [SerializeField] float transitionThreshold = 0.5f; // 閾値

    #endregion

    /// <summary>
    /// Created here so it already exists when the level watcher in Start first loads data into it.
    /// </summary>
    private void Awake()
    {
        userData= new UserData();
    }

    void Start()
    {
        // Count of level names, used as the upper end of the rank roll.
        int maxCount = System.Enum.GetNames(typeof(PlayerManager.Gamelevel)).Length;


        // Parks the panel one width left of its anchor; offScreenLeft is also captured later as
        // the slide-out target.
        Vector2 offScreenLeft = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);
        rectTransform.anchoredPosition = offScreenLeft;
        action = GameAction.Instance;

        // Move presses step the level only in the start selector and only while the panel is open.
        this.UpdateAsObservable()
            .Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.startSelecter)
            .Where(_ => action._moveAction.WasPressedThisFrame())
            .Where(_ => scoreOpen)
            .Subscribe(_ => { SetScore(action._moveAction.ReadValue<Vector2>().x, action._moveAction.ReadValue<Vector2>().y); })
            .AddTo(gameObject);
        // Runs for the initial level as well as for every later change, so the panel is filled
        // before it is first opened.
        this.ObserveEveryValueChanged(_ => level)
            .Subscribe(a => { LoadAndShowUserData(a); })
            .AddTo(gameObject);

        // A parry press while open closes the panel and clears the shared gameScore flag.
        this.ObserveEveryValueChanged(_ => action._parryAction.WasPressedThisFrame())
            .Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.startSelecter)
            .Where(a => a)
            .Where(_ => scoreOpen)
            .Subscribe(_ =>
            {
                
                    scoreOpen = false;
                
                PlayerManager.Instance.gameScore.Value = false;
            })
            .AddTo(gameObject);

        // Copies the open state into gameScore, then animates in whichever direction the new value
        // asks for.
        this.ObserveEveryValueChanged(_ => scoreOpen)
            .Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.startSelecter)
            .Subscribe(a => {
                PlayerManager.Instance.gameScore.Value = a;
                if (scoreOpen)
                {
                    // No UI element stays selected while the panel is shown; ForceRestore on close
                    // brings focus back.
                    EventSystem.current.SetSelectedGameObject(null);
                    gameObject.SetActive(true);
                    float lerpValue = 0f;
                    // Killing the running tween stops an earlier slide from fighting this one over
                    // anchoredPosition.
                    if (sequence != null && sequence.IsActive() && sequence.IsPlaying())
                    {
                        sequence.Kill();
                    }
                    sequence = DOTween.Sequence();
                    // Slides in over 0.6 s, then tweens lerpValue from 0 to 1 over 1 s and redraws
                    // the rank on each update.
                    sequence.Append(rectTransform.DOAnchorPosX(0, 0.6f).SetEase(Ease.InSine))
                            .Append(DOTween.To(() => lerpValue, x => lerpValue = x, 1f, 1f)
                            .SetEase(ease).OnUpdate(() =>
                            {
                                int count = 0;

                                // ランダム
                                if (lerpValue < transitionThreshold)
                                {
                                    count = Random.Range(0, maxCount); // 完全ランダム
                                }
                                // 徐々に固定スコアへ
                                else
                                {
                                    // Remaps the part after the threshold to 0..1; with threshold
                                    // 0.5 and lerpValue 0.75, t is 0.5 and count becomes half of
                                    // maxCount, rounded.
                                    float t = (lerpValue - transitionThreshold) / (1f - transitionThreshold);
                                    float eased = Mathf.Lerp(0f, 1f, t);
                                    count = Mathf.RoundToInt(Mathf.Lerp(0f, maxCount, eased));
                                }
                                string text = SetRankEnum(count).ToString();
                                scoreRankB.text = text;
                                scoreRankM.text = text;
                                scoreRankT.text = text;
                            }).OnComplete(() => {
                                // After the roll, shows the aggregated rank if the level has saved
                                // data, otherwise "?".
                                string rank = ES3.KeyExists(level.ToString()) ? userData.scoreRank.ToString() : "?"; // データがなければ「?」
                                scoreRankB.text = rank;
                                scoreRankM.text = rank;
                                scoreRankT.text = rank;
                            })
                            );
                }
                else
                {
                    if (sequence != null && sequence.IsActive() && sequence.IsPlaying())
                    {
                        sequence.Kill();
                    }
                    sequence = DOTween.Sequence();
                    sequence.Append(rectTransform.DOAnchorPosX(offScreenLeft.x, 0.4f).SetEase(Ease.InSine))
                            .OnComplete(() =>
                            {
                                    GamepadFocusManager.Instance?.ForceRestore();

                                // Deactivates only after the slide-out finishes, so the panel
                                // stays visible while moving.
                                gameObject.SetActive(false);
                            });
                }
            })
            .AddTo(gameObject);

        
        // Hidden at the end of Start, after all subscriptions are made.
        gameObject.SetActive(false);
    }
    public void SetScore(float x = 0, float y = 0)
    {
        // Positive x or y goes up a level, negative goes down, zero on both keeps it; x=1, y=-1
        // goes up because the first test wins.
        if (0 < x || 0 < y)
        {
            level = SetLevelEnum((int)level + 1);
        }
        else if (x < 0 || y < 0)
        {
            level = SetLevelEnum((int)level - 1);
        }
    }

    /// <summary>
    /// Reads a list of JSON strings stored under the level's name and hands the parsed runs to
    /// UserDataSetter.
    /// </summary>
    public void LoadAndShowUserData(PlayerManager.Gamelevel Key)
    {
        string key = Key.ToString();

        // キーが存在しない場合は早期リターン
        if (!ES3.KeyExists(key))
        {
            // When there is no key, nonData shows zeros and "?" instead.
            Debug.LogWarning($"No data found for key: {key}");
            nonData();
            return;
        }

        // リストを再利用してアロケーションを減らす
        if (userDataList == null)
            userDataList = new List<UserData>();
        else
            userDataList.Clear();

        // ES3からロード（nullで安全に）
        var jsonList = ES3.Load<List<string>>(key, null);
        // When the list is empty, the texts keep what they showed before.
        if (jsonList == null || jsonList.Count == 0)
        {
            Debug.LogWarning($"No data found for key: {key}");
            return;
        }

        // 容量を事前確保するとReallocが減る
        userDataList.Capacity = Mathf.Max(userDataList.Capacity, jsonList.Count);

        for (int i = 0; i < jsonList.Count; i++)
        {
            var json = jsonList[i];
            // Empty entries are skipped rather than parsed.
            if (string.IsNullOrEmpty(json))
                continue;

            // JsonUtility.FromJson を使ってオブジェクトを生成
            var data = JsonUtility.FromJson<UserData>(json);
            if (data != null)
                userDataList.Add(data);
        }

        UserDataSetter(userDataList);
    }

    /// <summary>
    /// Fills a fresh userDataList for the level but updates no text and does not aggregate.
    /// </summary>
    public void LoadUserData(PlayerManager.Gamelevel Key)
    {
        userDataList=new List<UserData>();
        var jsonList = ES3.Load<List<string>>(Key.ToString());
        for (int i = 0; i < jsonList.Count; i++)
        {
            var obj = new UserData();
            JsonUtility.FromJsonOverwrite(jsonList[i], obj);
            userDataList.Add(obj);
        }
        
    }


    PlayerManager.Gamelevel SetLevelEnum(int count)
    {
        int maxCount = System.Enum.GetNames(typeof(PlayerManager.Gamelevel)).Length;

        // Keeps the index between 0 and the name count minus 3; with five names, SetScore can only
        // reach indexes 0 to 2.
        int checkCount = System.Math.Clamp(count, 0, maxCount-3);
        return (PlayerManager.Gamelevel)System.Enum.ToObject(typeof(PlayerManager.Gamelevel), checkCount);
    }

    UserData.ScoreRank SetRankEnum(int number)
    {
        // Enum.ToObject does not reject numbers outside the defined members; ToString then prints
        // the number itself.
        return (UserData.ScoreRank)System.Enum.ToObject(typeof(UserData.ScoreRank), number);
    }

    public void OpenPanel()
    {
        transform.DOScale(Vector3.one, 1).SetEase(Ease.InSine);
    }

    public void ClosePanel()
    {
        // Shrinks with a back ease and deactivates the object once the scale reaches zero.
        transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() => {
            gameObject.SetActive(false);
        });
    }
    public void SetIsActive(bool value)
    {
        // The external way to open or close the panel; the scoreOpen watcher in Start does the
        // rest.
        scoreOpen = value;
    }
    public void SetText(UserData userData)
    {
        #region 代入
        nando.text = level.ToString();
        bestTime.text = SetTimerText(userData.time);
        heikinTime.text = SetTimerText(userData.avarageTime);


        parryFast.text = "最速:" + userData.parryFast.ToString("F2") + "秒";
        parryHeikin.text = "平均:" + userData.parryTime.ToString("F2") + "秒";
        // Casting to int drops the fraction before padding, so 87.9 becomes "087".
        parrySuccesPer.text = "成功率:" + ((int)userData.parryAvarage).ToString("D3") + "％";
        hitPer.text = "被弾率" + ((int)userData.hitParSeconds).ToString("D3") + "％";
        // Pads to four digits, so 16 becomes "0016".
        takeDown.text = userData.gekitui.ToString("D4") + "体";
        scoreRankB.text = userData.scoreRank.ToString();
        scoreRankM.text = userData.scoreRank.ToString();
        scoreRankT.text = userData.scoreRank.ToString();
        #endregion
    }
    public void nonData()
    {
        #region 
        // Writes the placeholder values used when a level has no saved runs.
        Debug.Log(level);

        nando.text = level.ToString();
        bestTime.text = SetTimerText(0);
        heikinTime.text = SetTimerText(0);

        parryFast.text = "最速:" + 0.ToString("F2") + "秒";
        parryHeikin.text = "平均:" + 0.ToString("F2") + "秒";
        parrySuccesPer.text = "成功率:" + 0.ToString("D3") + "％";
        hitPer.text = "被弾率" + 0.ToString("D3") + "％";
        takeDown.text = 0.ToString("D4") + "体";
        scoreRankB.text = "?";
        scoreRankM.text = "?";
        scoreRankT.text = "?";
        #endregion
    }
    public string SetTimerText(float time)
    {
        // 秒を分と秒に分解
        int minutes = Mathf.FloorToInt(time / 60); // 分
        int seconds = Mathf.FloorToInt(time % 60); // 秒
        int milliseconds = Mathf.FloorToInt((time % 1) * 1000); // ミリ秒
        // Keeps hundredths: 125.678 gives 2 min, 5 s, 678 ms, then 67, shown as "02:05:67".
        milliseconds = milliseconds / 10; // 二桁に変更

        return $"{minutes:D2}:{seconds:D2}:{milliseconds:D2}";
    }

    public void UserDataSetter(List<UserData> data)
    {
        // An empty list leaves userData and the texts unchanged.
        if(data.Count == 0)
        {
            return;
        }

        userData.time = data.Min(x => x.time);            // inf,inf,10 → 10
        userData.parryFast = data.Min(x => x.parryFast);      // inf,inf,20 → 20

        userData.parryTime = data.Average(x => x.parryTime);      // inf,inf,30 → 30
        userData.hitPenaTime = data.Average(x => x.hitPenaTime);      // inf,inf,30 → 30
        userData.avarageTime = data.Average(x => x.time);         // 10,10,30 → 16.67

        userData.gekitui = (int)data.Average(x => x.gekitui);          // 10,10,30 → 16

        // Only runs with at least one parry count toward the success rate, which avoids dividing
        // by zero; runs of 8/10 and 5/5 give 80 and 100, averaging 90.
        var validParries = data.Where(x => x.parryCount > 0);
        userData.parryAvarage = validParries.Any()
            ? validParries.Average(x => ((float)x.parrySucces / x.parryCount * 100))
            : 0;

        // A stageTime of 0 counts as 180 s; runs with times 0 and 120 and penalties 30 and 30 give
        // 60/300, or 20%.
        float totalSeconds = data.Sum(x => x.stageTime == 0 ? 180 : x.stageTime); // 総実行秒数
        float totalPenalty = data.Sum(x => x.hitPenaTime);       // 総ペナルティ時間

        // The guard returns 0 instead of dividing by a zero total.
        userData.hitParSeconds = (totalSeconds != 0)?totalPenalty / totalSeconds * 100: 0; // 被弾割合(%)

        int rankCount = System.Enum.GetNames(typeof(UserData.ScoreRank)).Length;
        // 完全にランダムな値を返す
        int rank = Random.Range(0, rankCount);
        userData.scoreRank=SetRankEnum(rank);


        // Pushes the fresh aggregate to all the text fields.
        SetText(userData);
    }
}
