using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One achievement with its levels, as a game builds it.
/// Progress goes through AchievementsManager.Instance: a reached level is asked of the server,
/// and changes only when the server replies.
/// </summary>
public class Achievement
{
    public int ID;
    /// <summary>
    /// The AchievementFunction subclass whose events move this achievement.
    /// </summary>
    public Type ActionType;
    /// <summary>
    /// The server's ID of each level, lowest first.
    /// </summary>
    public int[] LevelIds;
    /// <summary>
    /// The amount each level needs, as a running total.
    /// </summary>
    public int[] LevelAmounts;
    /// <summary>
    /// Each level's Google Play achievement ID; null or empty where there is none.
    /// </summary>
    public string[] AndroidIds;
    /// <summary>
    /// Zero or less means no bound on that side.
    /// </summary>
    public int minClientVersion;
    public int maxClientVersion;
    public bool hidden;
    public int UISortingOrder;

    public int LocalAmount;
    /// <summary>
    /// Zero-based level indexes, -1 for none.
    /// </summary>
    public int LocalCompleted = -1;
    public int LocalCollected = -1;
    public int OtherUserCompleted = -1;
    public int OtherUserCollected = -1;

    public int GetMaxLevel()
    {
        return LevelIds != null ? LevelIds.Length : 0;
    }

    public bool GetIsCollectable(bool otherUser)
    {
        if (otherUser)
        {
            return OtherUserCompleted > OtherUserCollected;
        }
        return LocalCompleted > LocalCollected;
    }

    /// <summary>
    /// Default step: adds the payload's "amount", or 1 where it has none.
    /// </summary>
    public void Compute(Dictionary<string, object> data)
    {
        object amount;
        Update(data.TryGetValue("amount", out amount) ? (int)amount : 1, true);
    }

    public void Update(int iAmount, bool add)
    {
        LocalAmount = add ? LocalAmount + iAmount : iAmount;
        CheckNextLevel();
    }

    void CheckNextLevel()
    {
        int next = LocalCompleted + 1;
        if (next >= GetMaxLevel())
        {
            return;
        }
        if (LocalAmount >= LevelAmounts[next])
        {
            AchievementsManager.Instance.SendAchievementLevelUpRequest(this, LevelIds[next]);
        }
        else
        {
            ReportProgress(next);
        }
    }

    void ReportProgress(int level)
    {
        if (HasAndroidId(level))
        {
            float progress = Math.Min(100.0f, 100.0f * LocalAmount / LevelAmounts[level]);
            AchievementsManager.Instance.NotifyAchievementProgress(this, AndroidIds[level], progress, OnGooglePlayReply);
        }
    }

    bool HasAndroidId(int level)
    {
        return AndroidIds != null && level < AndroidIds.Length && !string.IsNullOrEmpty(AndroidIds[level]);
    }

    void OnGooglePlayReply(bool success)
    {
        if (!success)
        {
            Debug.LogWarning("Google Play did not take the report of achievement " + ID);
        }
    }

    public void LevelUpResponse(int levelId, bool success)
    {
        int level = Array.IndexOf(LevelIds, levelId);
        if (!success || level <= LocalCompleted)
        {
            return;
        }
        LocalCompleted = level;
        AchievementsManager.Instance.NotifyAchievementLevelUnlocked(this, level);
        AchievementsManager.Instance.EnqueueLastestAchievement(this);
        if (HasAndroidId(level))
        {
            AchievementsManager.Instance.NotifyAchievementUnlock(this, AndroidIds[level], OnGooglePlayReply);
        }
        // The amount may already pass the next level too.
        CheckNextLevel();
    }

    public void RewardCollectedResponse(int levelId, bool success)
    {
        int level = Array.IndexOf(LevelIds, levelId);
        if (!success || level <= LocalCollected)
        {
            return;
        }
        LocalCollected = level;
        AchievementsManager.Instance.NotifyAchievementRewardCollected(this, level);
    }

    /// <summary>
    /// The server's word that the level is completed, and collected too unless toCollect.
    /// </summary>
    public void SynchCompletionState(int levelId, bool toCollect, bool otherUser)
    {
        int level = Array.IndexOf(LevelIds, levelId);
        if (otherUser)
        {
            OtherUserCompleted = Math.Max(OtherUserCompleted, level);
            if (!toCollect)
            {
                OtherUserCollected = Math.Max(OtherUserCollected, level);
            }
            return;
        }
        LocalCompleted = Math.Max(LocalCompleted, level);
        if (!toCollect)
        {
            LocalCollected = Math.Max(LocalCollected, level);
        }
        LocalAmount = Math.Max(LocalAmount, LevelAmounts[level]);
    }

    /// <summary>
    /// Reports every completed level as unlocked and the next level's progress.
    /// </summary>
    public void SynchGooglePlayAchi()
    {
        for (int i = 0; i <= LocalCompleted; i++)
        {
            if (HasAndroidId(i))
            {
                AchievementsManager.Instance.NotifyAchievementUnlock(this, AndroidIds[i], OnGooglePlayReply);
            }
        }
        if (LocalCompleted + 1 < GetMaxLevel())
        {
            ReportProgress(LocalCompleted + 1);
        }
    }
}
