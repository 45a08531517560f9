/*
 * Records one play result per difficulty level by watching PlayerManager's reactive state. When a
 * battle starts it creates a fresh UserData, and while that record exists it copies each new limit
 * timer value into it. When the result state is reached it fills in the timing values and passes
 * the record to SaveValue. SaveValue appends the record as JSON to an ES3 string list keyed by the
 * level name and keeps only the newest entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using KanKikuchi.AudioManager;

public class SaveManager : MonoBehaviour
{
    [SerializeField]  List<UserData> userDatas;
    private PlayerManager playerManager;
    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        // ObserveEveryValueChanged polls every frame and emits only when the state differs, so
        // this runs once each time the result state is entered, not on every frame the state stays
        // there.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.result)
            .Subscribe(_ =>
            {
                UserData setResult = playerManager.userData;
                setResult.time = playerManager.gameTime.Value;
                setResult.parryFast = playerManager.HighReflexesTime.Value;
                setResult.hitPenaTime = playerManager.hitMinusCount.Value;
                SaveValue(playerManager.gameLevel.Value, playerManager.userData);
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
    .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>
            {
                playerManager.userData = new UserData();
            })
            .AddTo(this.gameObject);

            this.ObserveEveryValueChanged(_ => playerManager.limitTimer.Value)
            .Where(_ => playerManager.userData != null)
            .Subscribe(a =>
            {
                playerManager.userData.stageTime = a;
            })
            .AddTo(this.gameObject);
    }
    /// <summary>
    /// データを保存する
    /// </summary>
    /// <param name="Key"></param>
    /// <param name="userData"></param>
    public void SaveValue(PlayerManager.Gamelevel Key, UserData userData)
    {
        int maxCount = 10;
        string key = Key.ToString();
        // 既存リストをロード（なければ空リスト）
        var list = ES3.Load<List<string>>(key, new List<string>()) ?? new List<string>();

        // 新データを JSON に変換して追加
        string jsonData = JsonUtility.ToJson(userData);

        if (string.IsNullOrEmpty(jsonData))
        {
            Debug.LogError($"Failed to serialize userData: {userData}");
            return;
        }
        list.Add(jsonData);

        if (maxCount <= 0)
        {
            Debug.LogError("maxCountが0なので10に変更");
            maxCount = 10;
        }

        // Keeps the newest maxCount entries: with 10 saved and one appended, Count is 11, so the
        // single oldest element at index 0 is removed before saving.
        if (list.Count > maxCount)
        {
            list.RemoveRange(0, list.Count - maxCount);
        }

        // 上書き保存
        ES3.Save(key, list);
    }
}
