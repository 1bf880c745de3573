/*
 * Checks AchievementsManager through its public calls against the UnityEngine stubs, with each
 * test playing the server by calling the response methods itself. NewManager clears the shared
 * static server state and winds the clock on before making a fresh manager. Started then
 * initializes that manager, and Achi builds achievements with predictable level and Play IDs.
 * DoublingFunction exercises a game-defined function type: both its step override and the
 * first-run check that holds back the Google Play sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share AchievementsManager.Instance and the stand-in's clock.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game's own achievement function: adds twice the amount, and needs a second first run pass.
/// </summary>
public class DoublingFunction : AchievementFunction
{
    /// <summary>
    /// Counts calls to ThrowEventsForBackwardCompatibility; it is static, so the test that reads it
    /// sets it to 0 first.
    /// </summary>
    public static int asked;

    protected override void ComputeStep(Achievement pAchi, Dictionary<string, object> data)
    {
        // The full new total is passed: the custom-function test expects 5 plus 2 * 1 to leave
        // exactly 7, so the amount is set here, not added again.
        UpdateAchievement(pAchi, pAchi.LocalAmount + 2 * (int)data["amount"]);
    }

    public override bool ThrowEventsForBackwardCompatibility()
    {
        asked++;
        // False on the first call and true from the second call on.
        return asked > 1;
    }
}

public class AchievementsManagerTests
{
    static AchievementsManager NewManager()
    {
        // Lets coroutines of earlier tests run out before the new manager becomes Instance.
        Time.Advance(10.0f);
        // Advance resumes each due coroutine only once per call, so this second call lets a
        // routine finish whose next wait also fits in 10 seconds.
        Time.Advance(10.0f);
        // These lists are static, so one test's server state would otherwise reach the next
        // manager's start.
        AchievementsManager.completedAchiesLevels = null;
        AchievementsManager.achiLevelsToCollect = null;
        return new GameObject("Achievements").AddComponent<AchievementsManager>();
    }

    static AchievementsManager Started(string userId, params Achievement[] achievements)
    {
        AchievementsManager manager = NewManager();
        manager.Initialize(1, userId, achievements.ToList(), typeof(AchievementFunction).Assembly);
        return manager;
    }

    /// <summary>
    /// Level i of achievement ID has the level ID ID * 100 + i.
    /// </summary>
    static Achievement Achi(int id, params int[] levelAmounts)
    {
        // For example, Achi(1, 5, 10) gives level IDs 100 and 101, running totals 5 and 10, and
        // Play IDs play1_0 and play1_1.
        return new Achievement
        {
            ID = id,
            ActionType = typeof(AchievementFunction),
            LevelIds = levelAmounts.Select((amount, i) => id * 100 + i).ToArray(),
            LevelAmounts = levelAmounts,
            AndroidIds = levelAmounts.Select((amount, i) => "play" + id + "_" + i).ToArray(),
        };
    }

    static Dictionary<string, object> Amount(int amount)
    {
        return new Dictionary<string, object> { { "amount", amount } };
    }

    [Fact]
    public void StartRegistersWhatFitsTheClientVersionAndANullListLeavesTheManagerAsItWas()
    {
        Achievement open = Achi(1, 5), fromTwo = Achi(2, 5), fromThree = Achi(3, 5), upToTwo = Achi(4, 5), upToOne = Achi(5, 5), noType = Achi(6, 5);
        fromTwo.minClientVersion = 2;
        fromThree.minClientVersion = 3;
        upToTwo.maxClientVersion = 2;
        upToOne.maxClientVersion = 1;
        noType.ActionType = null;
        AchievementsManager manager = NewManager();
        // At client version 2 the bounds are expected to be inclusive: a minimum of 2 and a
        // maximum of 2 fit, a minimum of 3 or a maximum of 1 do not, and a missing ActionType
        // leaves the achievement out.
        manager.Initialize(2, "start", new List<Achievement> { open, fromTwo, fromThree, upToTwo, upToOne, noType }, typeof(AchievementFunction).Assembly);

        Assert.True(manager.IsInitialized());
        Assert.Equal(new[] { open, fromTwo, upToTwo }, manager.GetAchievementsGroup(typeof(AchievementFunction)));

        // A null list with another version and user is expected to change nothing, and the reset
        // after it still rebuilds from the first call's list and user.
        manager.Initialize(5, "someone else", null);
        manager.ResetAllAchievements();
        Assert.Equal("start", manager.GetUserIdForPlayerPref());
        Assert.Equal(new[] { open, fromTwo, upToTwo }, manager.GetAchievementsGroup(typeof(AchievementFunction)));
    }

    [Fact]
    public void ServerStateCountsCompletedAndCollectableLevelsAtStart()
    {
        Achievement achi = Achi(1, 5, 10, 20);
        AchievementsManager manager = NewManager();
        AchievementsManager.completedAchiesLevels = new List<int> { 100, 101 };
        AchievementsManager.achiLevelsToCollect = new List<int> { 101 };
        // Level 100 arrives completed and collected, and 101 completed but still to collect. So
        // one level counts as completed, one as collectable, and the amount is raised to level
        // 101's total of 10.
        manager.Initialize(1, "server", new List<Achievement> { achi }, typeof(AchievementFunction).Assembly);

        Assert.Equal(1, manager.GetCompletedAchievementsCount());
        Assert.Equal(1, manager.GetCollectableAchievementsCount());
        Assert.Equal(10, achi.LocalAmount);
    }

    [Fact]
    public void GameEventAddsTheAmountReportsProgressAndAsksForTheReachedLevel()
    {
        Achievement achi = Achi(1, 5);
        AchievementsManager manager = Started("event", achi);
        List<float> progress = new List<float>();
        List<int> requests = new List<int>();
        manager.OnAchievementProgress += (sender, e) => progress.Add(e.progress);
        manager.OnAchievementLevelUpRequest += (sender, e) => requests.Add(e.achiLevelId);

        manager.AchievementEvent<AchievementFunction>(Amount(3));
        // Neither a null payload nor an event of another function type is expected to change the
        // amount or report progress.
        manager.AchievementEvent<AchievementFunction>(null);
        manager.AchievementEvent<DoublingFunction>(Amount(3));
        Assert.Equal(3, achi.LocalAmount);
        // An amount of 3 out of 5 reports 60 percent for the first level's Play ID.
        Assert.Equal(new[] { 60.0f }, progress);
        Assert.Empty(requests);

        manager.AchievementEvent<AchievementFunction>(Amount(2));
        // Reaching 5 asks for level 100, but the level stays uncompleted while no reply comes.
        Assert.Equal(new[] { 100 }, requests);
        Assert.Equal(-1, achi.LocalCompleted);
    }

    [Fact]
    public void UpdateByIdSetsTheAmount()
    {
        Achievement achi = Achi(1, 5);
        AchievementsManager manager = Started("update", achi);
        manager.AchievementEvent<AchievementFunction>(Amount(3));

        // Sets the amount to 4 rather than adding 4 to the 3.
        manager.AchievementUpdate(1, 4);
        Assert.Equal(4, achi.LocalAmount);
    }

    [Fact]
    public void LevelUpReplyCompletesTheLevelOnlyOnSuccess()
    {
        Achievement achi = Achi(1, 5, 10);
        AchievementsManager manager = Started("levelup", achi);
        List<string> events = new List<string>();
        manager.OnAchievementLeveledUp += (sender, e) => events.Add("leveled up " + e.achievement.ID);
        manager.OnAchievementUnlock += (sender, e) => events.Add("unlocked " + e.androidId);
        manager.OnSaveLatestAchievement = latest => events.Add("saved " + latest);

        manager.AchievementLevelUpResponse(100, false);
        Assert.Equal(-1, achi.LocalCompleted);
        Assert.Empty(events);

        manager.AchievementLevelUpResponse(100, true);
        Assert.Equal(0, achi.LocalCompleted);
        // The order follows LevelUpResponse: the level-up notice, then the save of the
        // latest-achievements ID list, then the Play unlock.
        Assert.Equal(new[] { "leveled up 1", "saved 1", "unlocked play1_0" }, events);
        Assert.Equal(new[] { achi }, manager.GetLatestAchievements());
    }

    [Fact]
    public void RewardRepliesRefreshTheInterfaceOnceAfterTheLastOfABurst()
    {
        Achievement achi = Achi(1, 5, 10);
        AchievementsManager manager = Started("reward", achi);
        List<int> requests = new List<int>();
        List<Achievement> collected = new List<Achievement>();
        int refreshes = 0;
        manager.OnAchievementRewardCollectRequest += (sender, e) => requests.Add(e.achiLevelId);
        manager.OnAchievementRewardCollected += (sender, e) => collected.Add(e.achievement);
        manager.OnUpdateInterface = () => refreshes++;
        // Level 101 is completed directly, so both levels are open to collect.
        manager.AchievementLevelUpResponse(101, true);

        manager.SendAchievementLevelRewardCollectRequest(achi, 100);
        Assert.Equal(new[] { 100 }, requests);
        manager.AchievementLevelRewardCollect(100, true);
        Time.Advance(0.5f);
        manager.AchievementLevelRewardCollect(101, false);
        Time.Advance(0.5f);
        Assert.Equal(0, refreshes);
        Time.Advance(0.5f);
        // No refresh by 1.0 s but one by 1.5 s, after replies at 0 and 0.5 s, is the expected
        // timing of a single refresh after the burst.
        Assert.Equal(1, refreshes);
        Assert.Equal(new[] { achi }, collected);
        // Only level 100 is collected, and that is what the completed count is expected to show
        // here.
        Assert.Equal(1, manager.GetCompletedAchievementsCount());
    }

    [Fact]
    public void LatestAchievementsKeepTheNewestFourAndAreReadBack()
    {
        Achievement[] achis = Enumerable.Range(1, 6).Select(id => Achi(id, 5)).ToArray();
        achis[5].hidden = true;
        AchievementsManager manager = Started("latest", achis);
        foreach (Achievement achi in achis)
        {
            manager.AchievementLevelUpResponse(achi.LevelIds[0], true);
        }
        // The hidden sixth achievement is expected to stay out, leaving IDs 2 to 5, oldest first.
        Assert.Equal(achis.Skip(1).Take(4), manager.GetLatestAchievements());

        // PlayerPrefs here keeps its values in memory for the process, so a new manager for the
        // same user id reads the same four back.
        manager = Started("latest", achis);
        Assert.Equal(achis.Skip(1).Take(4), manager.GetLatestAchievements());

        // The unknown ID 9 is dropped, leaving achievement 3.
        manager.LoadFromServerLatestAchievements("9,3");
        Assert.Equal(new[] { achis[2] }, manager.GetLatestAchievements());
        Assert.Equal(new[] { achis[0], achis[4] }, manager.GetLatestAchievementsFromString("1,9,5"));
        Assert.Empty(manager.GetLatestAchievementsFromString("none"));
    }

    [Fact]
    public void CountsAndListsCoverLevelsHiddenAchievementsAndSortingOrder()
    {
        Achievement first = Achi(1, 5, 10), second = Achi(2, 5), hidden = Achi(3, 5);
        first.UISortingOrder = 2;
        second.UISortingOrder = 1;
        hidden.hidden = true;
        AchievementsManager manager = Started("counts", first, second, hidden);
        manager.AchievementLevelUpResponse(100, true);
        manager.AchievementLevelRewardCollect(100, true);
        manager.AchievementLevelUpResponse(300, true);
        manager.AchievementLevelRewardCollect(300, true);
        // Levels that are completed and collected count as completed; achievement 2's level is
        // completed but not collected, so it counts only as collectable.
        manager.AchievementLevelUpResponse(200, true);

        Assert.Equal(3, manager.GetTotalAchievementsCount());
        Assert.Equal(4, manager.GetTotalAchievementsCount(true));
        Assert.Equal(1, manager.GetCompletedAchievementsCount());
        Assert.Equal(2, manager.GetCompletedAchievementsCount(includeHidden: true));
        Assert.Equal(1, manager.GetCollectableAchievementsCount());
        // The list copy leaves the hidden achievement out and sorts by UISortingOrder, while the
        // group keeps registration order and includes it.
        Assert.Equal(new[] { second, first }, manager.GetAchievementsListCopy());
        Assert.Equal(new[] { first, second, hidden }, manager.GetAchievementsGroup(typeof(AchievementFunction)));
    }

    [Fact]
    public void AnotherPlayersLevelsCountForOtherUserAndAreClearedOnEachCall()
    {
        AchievementsManager manager = Started("other", Achi(1, 5, 10), Achi(2, 5));

        // Three levels across two achievements count for the other player only.
        manager.SetUpAchievementsForOtherUser(new List<int> { 100, 101, 200 });
        Assert.Equal(3, manager.GetCompletedAchievementsCount(otherUser: true));
        Assert.Equal(0, manager.GetCompletedAchievementsCount());

        // The second call replaces the first set rather than adding to it.
        manager.SetUpAchievementsForOtherUser(new List<int> { 200 });
        Assert.Equal(1, manager.GetCompletedAchievementsCount(otherUser: true));
    }

    [Fact]
    public void ResetInitializesAgainFromTheStoredListWithTheSameVersion()
    {
        Achievement achi = Achi(1, 5);
        achi.minClientVersion = 2;
        List<Achievement> achievements = new List<Achievement> { achi };
        AchievementsManager manager = NewManager();
        manager.Initialize(2, "reset", achievements, typeof(AchievementFunction).Assembly);
        // Clearing the caller's list checks that reset works from a copy kept at start.
        achievements.Clear();
        AchievementsManager.completedAchiesLevels = new List<int> { 100 };
        AchievementsManager.achiLevelsToCollect = new List<int>();

        // Reset is expected to reuse client version 2, since achievement 1 only fits from that
        // version on.
        manager.ResetAllAchievements();
        Assert.Equal(1, manager.GetCompletedAchievementsCount());
    }

    [Fact]
    public void CustomFunctionRunsItsOverridesAndThePlaySyncWaitsForItsFirstRun()
    {
        Achievement achi = Achi(1, 5, 10);
        achi.ActionType = typeof(DoublingFunction);
        AchievementsManager manager = NewManager();
        DoublingFunction.asked = 0;
        AchievementsManager.completedAchiesLevels = new List<int> { 100 };
        AchievementsManager.achiLevelsToCollect = new List<int>();
        List<string> unlocks = new List<string>();
        List<float> progress = new List<float>();
        manager.OnAchievementUnlock += (sender, e) => unlocks.Add(e.androidId);
        manager.OnAchievementProgress += (sender, e) => progress.Add(e.progress);

        // The first check returns false at start, so the Play sync waits. The second check, one
        // advance later, returns true, and the next advance shows the unlock for level 0 and 50
        // percent (5 of 10) for level 1.
        manager.Initialize(1, "custom", new List<Achievement> { achi });
        Assert.Equal(1, DoublingFunction.asked);
        Time.Advance(1.0f);
        Assert.Equal(2, DoublingFunction.asked);
        Assert.Empty(unlocks);
        Time.Advance(1.0f);
        Assert.Equal(new[] { "play1_0" }, unlocks);
        Assert.Equal(new[] { 50.0f }, progress);

        manager.AchievementEvent<DoublingFunction>(Amount(1));
        // The server's level 100 raised the amount to 5, and the doubling step adds 2 * 1.
        Assert.Equal(7, achi.LocalAmount);
    }

    [Fact]
    public void CallsBeforeInitializeWarnAndReturnEmpty()
    {
        AchievementsManager manager = NewManager();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Debug writes warnings to Console, so redirecting Console captures them; the finally
        // block restores it for the other tests.
        Console.SetOut(output);
        try
        {
            Assert.Empty(manager.GetAchievementsListCopy());
            Assert.Empty(manager.GetLatestAchievements());
            Assert.Equal(0, manager.GetTotalAchievementsCount());
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("not initialized", output.ToString());
    }
}
