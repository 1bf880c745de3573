/*
 * Runs the achievement manager outside the engine, with this class playing both the game and its
 * server. Handlers reply at once with success to each level-up and reward request, acknowledge
 * each Google Play report, and print what the manager announces. Three achievements are
 * registered, three events of amount 4 are sent, the first listed achievement's first reward is
 * claimed, and the counts and latest achievements are printed. Time.Advance moves the clock on
 * between steps so the manager's coroutines can resume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Does the host's part: creates the manager, answers its requests as the game's server would
/// and moves game time on.
/// </summary>
public static class Program
{
    public static void Main()
    {
        AchievementsManager manager = new GameObject("Achievements").AddComponent<AchievementsManager>();
        manager.OnAchievementLevelUpRequest += (sender, e) => manager.AchievementLevelUpResponse(e.achiLevelId, true);
        manager.OnAchievementRewardCollectRequest += (sender, e) => manager.AchievementLevelRewardCollect(e.achiLevelId, true);
        // LocalCompleted is zero-based, so adding 1 prints a one-based level.
        manager.OnAchievementLeveledUp += (sender, e) => Console.WriteLine("Leveled up: achievement " + e.achievement.ID + " to level " + (e.achievement.LocalCompleted + 1));
        manager.OnAchievementRewardCollected += (sender, e) => Console.WriteLine("Reward collected: achievement " + e.achievement.ID + " level " + (e.achievement.LocalCollected + 1));
        manager.OnAchievementProgress += (sender, e) => { Console.WriteLine("Play progress: " + e.androidId + " " + e.progress + "%"); e.callback(true); };
        manager.OnAchievementUnlock += (sender, e) => { Console.WriteLine("Play unlock: " + e.androidId); e.callback(true); };
        manager.OnSaveLatestAchievement = latest => Console.WriteLine("Latest achievements saved: " + latest);
        manager.OnUpdateInterface = () => Console.WriteLine("Interface updated");

        List<Achievement> achievements = new List<Achievement>
        {
            new Achievement { ID = 1, ActionType = typeof(AchievementFunction), LevelIds = new[] { 101, 102, 103 }, LevelAmounts = new[] { 5, 10, 20 }, AndroidIds = new[] { "play_collector_1", "play_collector_2", "play_collector_3" } },
            new Achievement { ID = 2, ActionType = typeof(AchievementFunction), LevelIds = new[] { 201 }, LevelAmounts = new[] { 12 }, hidden = true },
            new Achievement { ID = 3, ActionType = typeof(AchievementFunction), LevelIds = new[] { 301 }, LevelAmounts = new[] { 1 }, minClientVersion = 2 },
        };
        // Client version 1 lies below achievement 3's minimum of 2.
        manager.Initialize(1, "player1", achievements, typeof(AchievementFunction).Assembly);
        Time.Advance(1.0f);

        for (int i = 0; i < 3; i++)
        {
            // Achievement 1 needs running totals of 5, 10 and 20, so if each event adds 4, the
            // totals 4, 8 and 12 reach its first two levels.
            manager.AchievementEvent<AchievementFunction>(new Dictionary<string, object> { { "amount", 4 } });
        }

        Achievement collector = manager.GetAchievementsListCopy()[0];
        manager.SendAchievementLevelRewardCollectRequest(collector, collector.LevelIds[0]);
        Time.Advance(1.0f);

        // Only achievement 2 is hidden, so the second count adds its one level.
        Console.WriteLine("Levels: " + manager.GetTotalAchievementsCount() + " (with hidden: " + manager.GetTotalAchievementsCount(true) + ")");
        Console.WriteLine("Completed: " + manager.GetCompletedAchievementsCount() + ", collectable: " + manager.GetCollectableAchievementsCount());
        foreach (Achievement achievement in manager.GetLatestAchievements())
        {
            Console.WriteLine("Latest: achievement " + achievement.ID);
        }
    }
}
