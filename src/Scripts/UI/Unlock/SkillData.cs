/*
 * One skill as an asset: its type, tier weight, name, description template, value and icon;
 * SkillDatabase reads the type and the value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkillData", menuName = "ScriptableObjects/CreateSkillData")]
public class SkillData : ScriptableObject
{
    public SkillType skillType; // スキルの種類
    public int skillTier; // ティア（抽選の重み）
    public string skillName; // スキル名
    public string description; // 説明文（[value] などを置き換える）
    public float skillValue; // スキルの値
    public Sprite icon; // アイコン
}
