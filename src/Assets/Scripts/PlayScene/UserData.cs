/*
 * Serializable record of one play's timings, parry and hit counts, and a letter rank from A to E,
 * held in public fields.
 */
using System;
using UnityEngine;

[Serializable]
public class UserData
{
    public float time;
    public float parryFast;
    public float parryTime;
    public float hitPenaTime;
    public float hitParSeconds;
    public float parryAvarage;

    public float avarageTime;
    public float stageTime;
    public int parrySucces;
    public int gekitui;
    public int parryCount;
    public enum ScoreRank
    {
        A,
        B,
        C,
        D,
        E,
    }
    public ScoreRank scoreRank;
}
