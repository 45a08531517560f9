/*
 * Holds the serialized skill list. Value scans it in order and returns the first entry whose type
 * exactly equals the argument, else 0, so a combined flag matches only an identical entry.
 */
using System.Collections.Generic;
using UnityEngine;
using KanKikuchi.AudioManager;

public class SkillDatabase : SingletonMonoBehaviour<SkillDatabase>
{
    [SerializeField]
    private List<SkillData> skills = new List<SkillData>(); // 抽選に出るスキル（1種類につき1つ）

    public IEnumerable<SkillData> AllSkills => skills;

    /// <summary>
    /// スキルの値を返す（持っていない種類は0）
    /// </summary>
    public float Value(SkillType type)
    {
        foreach (var skill in skills)
        {
            if (skill.skillType == type)
            {
                return skill.skillValue;
            }
        }
        return 0f;
    }
}
