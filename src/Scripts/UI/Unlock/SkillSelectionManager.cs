/*
 * Offers a set of distinct, not yet unlocked skills for the player to pick from, drawn at random
 * with weights by tier. StartSelection fills currentChoices and gives each slot its own reroll
 * budget. TryRerollChoice replaces one slot with a skill whose type is not already shown, and
 * SelectSkill hands the chosen type to ItemUnlockManager. StartSelection and TryRerollChoice
 * publish their results through OnChoicesUpdated. currentChoices and choiceRerollCounts are keyed
 * by the same slot index and are always cleared together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using System;
using KanKikuchi.AudioManager;

/// <summary>
/// Serialized so tier weights can be edited in the Inspector. Tiers missing from the list are drawn
/// with weight 1, and a tier listed twice makes ToDictionary throw when choices are drawn.
/// </summary>
[System.Serializable]
public class TierWeight
{
    public int tier;
    public float weight = 1f;
}



public class SkillSelectionManager : MonoBehaviour
{
    [SerializeField]
    private List<TierWeight> tierWeights = new List<TierWeight>
    {
        new TierWeight { tier = 0, weight = 3f },
        new TierWeight { tier = 1, weight = 2f },
        new TierWeight { tier = 2, weight = 1f }
    };
    [SerializeField]
    private int maxChoices = 3; // 最大選択肢数
    [SerializeField]
    private int rerollCountPerChoice = 1;

    private readonly List<SkillData> currentChoices = new(3);
    private readonly Dictionary<int, int> choiceRerollCounts = new();
    /// <summary>
    /// The list sent is currentChoices itself, so later changes show through it, while the reroll
    /// counts are a copy. refreshedIndex is null after a full draw and holds the slot index after a
    /// reroll.
    /// </summary>
    private readonly Subject<(List<SkillData> choices, Dictionary<int, int> rerollCounts, int? refreshedIndex)> onChoicesUpdated = new();
    public IObservable<(List<SkillData> choices, Dictionary<int, int> rerollCounts, int? refreshedIndex)> OnChoicesUpdated => onChoicesUpdated;
    public int CurrentChoiceCount => currentChoices.Count;


    /// <summary>
    /// 新しいスキル選択プロセスを開始し、選択肢を生成する
    /// </summary>
    public void StartSelection()
    {
        currentChoices.Clear();
        choiceRerollCounts.Clear();
        var pool = GetAvailableSkills();
        // If fewer unlockable skills remain than maxChoices, fewer slots are offered; with none
        // left, no event is sent and the choices stay empty.
        var count = Mathf.Min(pool.Count, maxChoices);
        if (count == 0) return;

        var weightMap = tierWeights.ToDictionary(t => t.tier, t => t.weight);
        var usedTypes = new HashSet<SkillType>();
        var initial = SelectWeightedByTier(pool, weightMap, count, usedTypes);

        for (var i = 0; i < count; i++)
        {
            currentChoices.Add(initial[i]);
            choiceRerollCounts[i] = rerollCountPerChoice;
        }

        onChoicesUpdated.OnNext((currentChoices, new Dictionary<int, int>(choiceRerollCounts), null));
    }
    /// <summary>
    /// 選択肢を再生成する
    /// </summary>
    public bool TryRerollChoice(int index)
    {
        // Remaining rerolls are checked first, and a slot is charged only once a replacement is
        // known to exist.
        if (index < 0 || index >= currentChoices.Count || choiceRerollCounts.GetValueOrDefault(index, 0) <= 0)
            return false;

        // Candidates exclude every shown type, including the one in this slot, so a reroll always
        // yields a different skill.
        var candidates = GetRerollCandidates(index);
        if (candidates.Count == 0) return false;
        choiceRerollCounts[index]--;

        var weightMap = tierWeights.ToDictionary(t => t.tier, t => t.weight);
        var usedTypes = currentChoices.Where((_, i) => i != index).Select(s => s.skillType).ToHashSet();
        var next = SelectWeightedByTier(candidates, weightMap, 1, usedTypes)[0];
        currentChoices[index] = next;

        onChoicesUpdated.OnNext((currentChoices, new Dictionary<int, int>(choiceRerollCounts), index));
        return true;
    }

    /// <summary>
    /// プレイヤーが選択したスキルを確定する
    /// </summary>
    /// <param name="index">選択された選択肢のインデックス</param>
    public void SelectSkill(int index)
    {
        // Out-of-range indexes are ignored. The choices are not cleared here; ClearChoices does
        // that.
        if (index >= 0 && index < currentChoices.Count)
        {
            var chosenSkill = currentChoices[index];
            ItemUnlockManager.Instance.Unlock(chosenSkill.skillType);
        }
    }

    /// <summary>
    /// スキル選択のUIを閉じる前に呼び出され、現在の選択肢をクリアする
    /// </summary>
    public void ClearChoices()
    {
        currentChoices.Clear();
        choiceRerollCounts.Clear();
    }

    /// <summary>
    /// 現在の選択肢リストから特定のインデックスの選択肢を取得する
    /// </summary>
    public SkillData GetChoice(int index)
    {
        return index >= 0 && index < currentChoices.Count ? currentChoices[index] : null;
    }
    /// <summary>
    /// 再抽選可能かどうかを返す
    /// </summary>
    public bool CanReroll(int index)
    {
        // Runs the same checks as TryRerollChoice without spending a reroll, so it can be called
        // freely to test a slot.
        return choiceRerollCounts.TryGetValue(index, out var count) && count > 0 && GetRerollCandidates(index).Count > 0;
    }


    /// <summary>
    /// 現在選択可能なスキルのリストを取得する
    /// </summary>
    private List<SkillData> GetAvailableSkills()
    {
        return SingletonMonoBehaviour<SkillDatabase>.Instance.AllSkills
            .Where(s => s.skillType != SkillType.None && s.skillType != SkillType.All && !ItemUnlockManager.Instance.IsSkillUnlocked(s.skillType))
            .ToList();
    }

    /// <summary>
    /// 再抽選候補を取得（現在の選択肢と重複しないものを返す）
    /// </summary>
    private List<SkillData> GetRerollCandidates(int index)
    {
        var forbidden = currentChoices.Select(s => s.skillType).ToHashSet();
        return GetAvailableSkills()
            .Where(s => !forbidden.Contains(s.skillType))
            .ToList();
    }

    /// <summary>
    /// Tier に基づく重み付けランダム抽出（重複回避付き）
    /// </summary>
    private List<SkillData> SelectWeightedByTier(List<SkillData> candidates, Dictionary<int, float> weightMap, int count, HashSet<SkillType> used)
    {
        var weighted = new List<SkillData>();
        foreach (var s in candidates)
        {
            if (used.Contains(s.skillType)) continue;
            var w = weightMap.TryGetValue(s.skillTier, out var weight) ? weight : 1f;
            // Each skill enters the pool once per tenth of its weight, at least once. With the
            // default weights, a tier 0 skill gets 30 entries, tier 1 gets 20 and tier 2 gets 10,
            // so tier 0 is three times as likely as tier 2 on a draw. A weight of 0 still leaves
            // one entry.
            var repeat = Mathf.Max(1, Mathf.RoundToInt(w * 10));
            for (var i = 0; i < repeat; i++) weighted.Add(s);
        }

        var results = new List<SkillData>();
        for (var i = 0; i < count && weighted.Count > 0; i++)
        {
            var idx = UnityEngine.Random.Range(0, weighted.Count);
            var picked = weighted[idx];
            // The used set is filled in place, so the caller's set grows too. Every entry of the
            // picked type is then removed, so no type repeats and results hold at most as many
            // skills as there are distinct unused types.
            if (used.Add(picked.skillType))
            {
                results.Add(picked);
                weighted.RemoveAll(x => x.skillType == picked.skillType);
            }
        }
        return results;
    }


}
