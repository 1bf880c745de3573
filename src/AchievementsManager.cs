/*
 * Keeps the game's achievements in one MonoBehaviour and routes gameplay events, server results
 * and UI notifications to them. Initialize filters the given achievements by client version,
 * indexes them by ID, by action type name and by level id, and creates one AchievementFunction
 * handler per type name. AchievementEvent<T> then passes event data to the handler named like T
 * for each achievement in that group. Level-up and reward collection are request/response pairs: a
 * Send method raises an event, and the matching response method finds the owning achievement
 * through the level map. A short queue of recently reached achievements is saved to PlayerPrefs
 * under a per-user key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only one instance per game should be used.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
    /// <summary>
    /// Capacity of the recent-achievements queue; EnqueueLastestAchievement drops the oldest entry
    /// once the queue holds this many.
    /// </summary>
    public const int LATEST_ACHI_AMOUNT = 4;

    /// <summary>
    /// Arguments for the level-up and reward events; achiLevelId defaults to 0 when a caller passes
    /// only the achievement.
    /// </summary>
    public class AchievementEventArgs : EventArgs
    {
        public Achievement achievement;
        public int achiLevelId;
        
        public AchievementEventArgs(Achievement achievement, int achiLevelId = 0)
        {
            this.achievement = achievement;
            this.achiLevelId = achiLevelId;
        }
    }

    /// <summary>
    /// Arguments for the progress and unlock events, carrying an id, a percentage and a callback
    /// the listener can invoke with its result.
    /// </summary>
    public class AchievementAndroidEventArgs : EventArgs
    {
        public Achievement achievement;
        public string androidId;
        public float progress;
        public Action<bool> callback;

        public AchievementAndroidEventArgs(Achievement achievement, string androidId, float progress, Action<bool> callback)
        {
            this.achievement = achievement;
            this.androidId = androidId;
            this.progress = progress;
            this.callback = callback;
        }
    }

    public event EventHandler<AchievementEventArgs> OnAchievementLevelUpRequest;
    public event EventHandler<AchievementEventArgs> OnAchievementLeveledUp;
    public event EventHandler<AchievementEventArgs> OnAchievementRewardCollectRequest;
    public event EventHandler<AchievementEventArgs> OnAchievementRewardCollected;
    public event EventHandler<AchievementAndroidEventArgs> OnAchievementProgress;
    public event EventHandler<AchievementAndroidEventArgs> OnAchievementUnlock;

    /// <summary>
    /// Invoked once, 0.85 seconds after the last reward-collect response in a burst; see
    /// UpdateInterfaceCoroutine.
    /// </summary>
    public Action OnUpdateInterface;
    /// <summary>
    /// Receives the comma-separated ID string each time the recent queue is saved.
    /// </summary>
    public Action<string> OnSaveLatestAchievement;

    /// <summary>
    /// Level ids completed on the server. These are filled from outside and read by
    /// AchiServerSynchReq. When this list is non-null, achiLevelsToCollect must also be non-null,
    /// because it is queried for every entry.
    /// </summary>
    public static List<int> completedAchiesLevels;
    public static List<int> achiLevelsToCollect;

    int clientVersion;

    private string userIdForPlayerPref;

    private List<Achievement> inputAchievements;
    private Assembly assemblyToSearch;
    private bool initialized = false;

    /// <summary>
    /// Maps a simple type name (no namespace) to one shared handler instance. It is built only on
    /// the first Initialize, and ResetAllAchievements reuses it.
    /// </summary>
    private Dictionary<string, AchievementFunction> m_kActionTypeHandlers;
    private Dictionary<int, Achievement> m_kAchievements = new Dictionary<int, Achievement>();
    private Dictionary<string, List<Achievement>> m_kAchievementsInGroups = new Dictionary<string, List<Achievement>>();
    /// <summary>
    /// Maps each level id to the achievement that owns it. Unlike the ID and group maps, Initialize
    /// does not clear it, so re-initializing only overwrites ids that appear again.
    /// </summary>
    private Dictionary<int, Achievement> m_kAchievementLevelToAchievements = new Dictionary<int, Achievement>();
    private Queue<Achievement> m_kLatestAchievements = new Queue<Achievement>();

    private static AchievementsManager localInstance = null;
    public static AchievementsManager Instance
    {
        get { return localInstance; }
    }

    private List<AchievementFunction> functionsToCheckForBackwardCompatibility;
    private Coroutine checkBackwardCompatibilityCoroutine, updateInterfaceCoroutine;

    /// <summary>
    /// Calling this again rebuilds the indexes and restarts the compatibility pass. Query methods
    /// log a warning and return empty results until the first successful call.
    /// </summary>
    public void Initialize(int clientVersion, string userId, List<Achievement> achievements, Assembly assemblyToSearch = null)
    {
        // A null list leaves the manager as it was.
        if (achievements == null)
        {
            Debug.LogError("Achievements list can not be null!");
            return;
        }
        this.clientVersion = clientVersion;
        this.userIdForPlayerPref = userId;
        this.assemblyToSearch = assemblyToSearch;
        inputAchievements = new List<Achievement>(achievements);

        // Stops a compatibility pass left over from an earlier call before the handler list it
        // reads is replaced.
        if (checkBackwardCompatibilityCoroutine != null)
        {
            StopCoroutine(checkBackwardCompatibilityCoroutine);
            checkBackwardCompatibilityCoroutine = null;
        }

        if (m_kActionTypeHandlers == null)
        {
            m_kActionTypeHandlers = new Dictionary<string, AchievementFunction>();
            // Scans every loaded assembly, not just assemblyToSearch. The base AchievementFunction
            // type itself matches too. Two matching types with the same simple name make Add
            // throw.
            var achievementFunctionTypes = (from domainAssembly in AppDomain.CurrentDomain.GetAssemblies()
                                            from assemblyType in domainAssembly.GetTypes()
                                            where typeof(AchievementFunction).IsAssignableFrom(assemblyType)
                                            select assemblyType).ToArray();
            for (int i = 0; i < achievementFunctionTypes.Length; i++)
            {
                string strCurType = achievementFunctionTypes[i].Name;
                if (assemblyToSearch == null)
                {
                    // CreateInstance looks the type up by its simple name in a single assembly. A
                    // type outside that assembly, or one that lives in a namespace, yields a null
                    // handler that later steps skip.
                    m_kActionTypeHandlers.Add(strCurType, (AchievementFunction)Assembly.GetCallingAssembly().CreateInstance(strCurType));
                }
                else
                {
                    m_kActionTypeHandlers.Add(strCurType, (AchievementFunction)assemblyToSearch.CreateInstance(strCurType));
                }
            }
        }

        m_kAchievements.Clear();
        m_kAchievementsInGroups.Clear();

        for (int i = 0; i < achievements.Count; i++)
        {
            Achievement inAchi = achievements[i];
            // A version bound of 0 or less means no bound. For example, with clientVersion 5, an
            // achievement with min 7 is skipped, and one with min 3 and max 0 is kept.
            // Achievements without an ActionType are skipped as well, since they could never be
            // grouped or handled.
            if ((inAchi.minClientVersion > 0 && clientVersion < inAchi.minClientVersion) ||
                (inAchi.maxClientVersion > 0 && clientVersion > inAchi.maxClientVersion) ||
                (inAchi.ActionType == null))
                continue;

            // With duplicate IDs the first achievement keeps the ID slot, but later duplicates
            // still enter the level map and their group.
            if (!m_kAchievements.ContainsKey(inAchi.ID))
            {
                m_kAchievements.Add(inAchi.ID, inAchi);
            }

            if (inAchi.LevelIds != null)
            {
                for (int j = 0; j < inAchi.LevelIds.Length; j++)
                {
                    m_kAchievementLevelToAchievements[inAchi.LevelIds[j]] = inAchi;
                }
            }

            List<Achievement> outList = null;
            // Groups use the same simple type name as the handler map, so AchievementEvent<T> can
            // find both with typeof(T).Name.
            m_kAchievementsInGroups.TryGetValue(inAchi.ActionType.Name, out outList);
            
            if (outList == null)
            {
                outList = new List<Achievement>();
                m_kAchievementsInGroups.Add(inAchi.ActionType.Name, outList);
            }
            if (!outList.Contains(inAchi))
            {
                outList.Add(inAchi);
            }
        }

        // Both calls run after the maps are filled, because they look achievements up by level id
        // and by ID.
        AchiServerSynchReq();
        LoadLatestAchievements();

        // Every non-null handler gets at least one ThrowEventsForBackwardCompatibility call.
        functionsToCheckForBackwardCompatibility = new List<AchievementFunction>();

        foreach(KeyValuePair<string, AchievementFunction> kvp in m_kActionTypeHandlers)
        {
            if (kvp.Value != null)
            {
                functionsToCheckForBackwardCompatibility.Add(kvp.Value);
            }
        }

        // Set before the coroutine starts, so handlers that report progress during the pass get
        // past the initialized checks.
        initialized = true;

        checkBackwardCompatibilityCoroutine = StartCoroutine(CheckBackwardCompatibilityCoroutine());
    }

    /// <summary>
    /// Each pass calls every remaining handler and drops those that return true, then waits one
    /// second. Iterating backwards keeps RemoveAt from skipping the next entry. A handler that
    /// never returns true keeps the loop alive, and the final SynchGooglePlayAchi loop is then
    /// never reached.
    /// </summary>
    IEnumerator CheckBackwardCompatibilityCoroutine()
    {
        while(functionsToCheckForBackwardCompatibility.Count > 0)
        {
            for(int i = functionsToCheckForBackwardCompatibility.Count - 1; i >= 0; i--)
            {
                if (functionsToCheckForBackwardCompatibility[i].ThrowEventsForBackwardCompatibility())
                {
                    functionsToCheckForBackwardCompatibility.RemoveAt(i);
                }
            }
            // This wait also follows the pass that empties the list, so the sync below starts at
            // least one second after Initialize.
            yield return new WaitForSeconds(1.0f);
        }

        foreach(KeyValuePair<int, Achievement> kvp in m_kAchievements)
        {
            if (kvp.Value!=null)
            {
                kvp.Value.SynchGooglePlayAchi();
            }
        }

        checkBackwardCompatibilityCoroutine = null;
    }

    /// <summary>
    /// Restarted on every reward-collect response, so a burst of responses gives a single interface
    /// update. For example, three responses 0.3 seconds apart produce one call 0.85 seconds after
    /// the last.
    /// </summary>
    IEnumerator UpdateInterfaceCoroutine()
    {
        yield return new WaitForSeconds(0.85f);

        if (OnUpdateInterface != null)
        {
            OnUpdateInterface();
        }

        updateInterfaceCoroutine = null;
    }

    /// <summary>
    /// Applies server-reported completed levels to their achievements. Each level is marked
    /// collectable if it is also in achiLevelsToCollect. Level ids without an owner are ignored.
    /// </summary>
    public void AchiServerSynchReq()
    {
        if (completedAchiesLevels != null)
        {
            for (int i = 0; i < completedAchiesLevels.Count; i++)
            {
                if (m_kAchievementLevelToAchievements.ContainsKey(completedAchiesLevels[i]))
                {
                    m_kAchievementLevelToAchievements[completedAchiesLevels[i]].SynchCompletionState(completedAchiesLevels[i], achiLevelsToCollect.Contains(completedAchiesLevels[i]), false);
                }
            }
        }
    }

    /// <summary>
    /// The last manager to wake replaces Instance; AchievementFunction.UpdateAchievement reaches
    /// the manager through it.
    /// </summary>
    void Awake ()
    {
        localInstance = this;
    }
    
    /// <summary>
    /// Parses a comma-separated ID list without touching the stored queue. The word "none" anywhere
    /// yields an empty list. Unknown IDs are skipped and order is kept, but a non-numeric entry
    /// makes int.Parse throw.
    /// </summary>
    public List<Achievement> GetLatestAchievementsFromString(string strLatestAchies)
    {
        List<Achievement> outAchis = new List<Achievement>();
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return outAchis;
        }
        if (string.IsNullOrEmpty(strLatestAchies))
        {
            return outAchis;
        }
        if (strLatestAchies.Contains("none"))
        {
            return outAchis;
        }

        string[] achiIdArray = strLatestAchies.Split(',');
        for (int i = 0; i < achiIdArray.Length; i++)
        {
            int achiId = int.Parse(achiIdArray[i]);
            if (!m_kAchievements.ContainsKey(achiId))
            {
                continue;
            }
            Achievement achievement = m_kAchievements[achiId];
            outAchis.Add(achievement);
        }

        return outAchis;
    }

    /// <summary>
    /// Returns a new list in queue order, oldest first.
    /// </summary>
    public List<Achievement> GetLatestAchievements()
    {
        List<Achievement> outAchis = new List<Achievement>();
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return outAchis;
        }
        foreach (Achievement achi in m_kLatestAchievements)
        {
            outAchis.Add(achi);
        }
        return outAchis;
    }

    /// <summary>
    /// Hidden achievements are never queued. The same achievement can be queued more than once.
    /// Every accepted call saves the whole queue.
    /// </summary>
    public void EnqueueLastestAchievement(Achievement pAchi)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        if (pAchi.hidden)
        {
            return;
        }
        
        if (m_kLatestAchievements.Count >= LATEST_ACHI_AMOUNT)
        {
            m_kLatestAchievements.Dequeue();
        }
        m_kLatestAchievements.Enqueue(pAchi);

        SaveLatestAchievements();
    }

    /// <summary>
    /// An empty string keeps the current queue. Anything else replaces it without writing
    /// PlayerPrefs.
    /// </summary>
    public void LoadFromServerLatestAchievements(string strLatestAchies)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        if(string.IsNullOrEmpty(strLatestAchies))
        {
            return;
        }

        LoadLatestAchievementsInternal(strLatestAchies);
    }

    /// <summary>
    /// Builds, for example, "3,7," from IDs 3 and 7, then removes the trailing comma to give "3,7".
    /// The only shown caller enqueues first, so the string is never empty when Remove runs.
    /// </summary>
    void SaveLatestAchievements()
    {
        string strLatestAchies = string.Empty;
        foreach (Achievement achi in m_kLatestAchievements)
        {
            strLatestAchies += achi.ID + ",";
        }
        strLatestAchies = strLatestAchies.Remove(strLatestAchies.Length - 1, 1);
        
        PlayerPrefs.SetString(userIdForPlayerPref + "LatestAchievements", strLatestAchies);
        PlayerPrefs.Save();

        if (OnSaveLatestAchievement != null)
        {
            OnSaveLatestAchievement(strLatestAchies);
        }
    }
    /// <summary>
    /// The default "none" covers a user with nothing saved yet.
    /// </summary>
    void LoadLatestAchievements()
    {
        LoadLatestAchievementsInternal(PlayerPrefs.GetString(userIdForPlayerPref + "LatestAchievements", "none"));
    }

    void LoadLatestAchievementsInternal(string strLatestAchies)
    {
        // Replaces the queue rather than clearing it, so a queue obtained from another source is
        // unaffected. IDs of achievements filtered out by client version are dropped, because only
        // m_kAchievements is consulted.
        m_kLatestAchievements = new Queue<Achievement>();

        if (strLatestAchies.Contains("none"))
        {
            return;
        }

        string[] achiIdArray = strLatestAchies.Split(',');
        for (int i = 0; i < achiIdArray.Length; i++)
        {
            int achiId = int.Parse(achiIdArray[i]);
            if (!m_kAchievements.ContainsKey(achiId))
            {
                continue;
            }
            Achievement achievement = m_kAchievements[achiId];
            m_kLatestAchievements.Enqueue(achievement);
        }
    }

    /// <summary>
    /// Returns an empty string before initialization, even if an ID was already stored.
    /// </summary>
    public string GetUserIdForPlayerPref()
    {
        if (initialized)
        {
            return userIdForPlayerPref;
        }
        return string.Empty;
    }

    /// <summary>
    /// Replays Initialize with the values from the last successful call. Handlers are reused, and
    /// the ID and group maps and the recent queue are rebuilt. Before any Initialize, the stored
    /// list is null, so Initialize logs an error and returns.
    /// </summary>
    public void ResetAllAchievements()
    {
        Initialize(clientVersion, userIdForPlayerPref, inputAchievements, assemblyToSearch);
    }

    /// <summary>
    /// Counts levels, not achievements. For example, two visible achievements with max levels 3 and
    /// 5 give 8.
    /// </summary>
    public int GetTotalAchievementsCount(bool includeHidden = false)
    {
        int iCount = 0;
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return iCount;
        }

        foreach (KeyValuePair<int, Achievement> kvp in m_kAchievements)
        {
            if (includeHidden || !kvp.Value.hidden)
            {
                iCount += kvp.Value.GetMaxLevel();
            }
        }
        return iCount;
    }

    /// <summary>
    /// Adds Collected + 1 levels per achievement, so a value of 2 counts 3 levels. The other user's
    /// -1 reset value from SetUpAchievementsForOtherUser counts 0.
    /// </summary>
    public int GetCompletedAchievementsCount(bool otherUser = false, bool includeHidden = false)
    {
        int iCount = 0;
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return iCount;
        }

        if(!otherUser)
        {
            foreach (KeyValuePair<int, Achievement> kvp in m_kAchievements)
            {
                if (includeHidden || !kvp.Value.hidden)
                {
                    iCount += kvp.Value.LocalCollected + 1;
                }
            }
        }
        else
        {
            foreach (KeyValuePair<int, Achievement> kvp in m_kAchievements)
            {
                if (includeHidden || !kvp.Value.hidden)
                {
                    iCount += kvp.Value.OtherUserCollected + 1;
                }
            }
        }
        return iCount;
    }
    
    /// <summary>
    /// Counts achievements, not levels, and hidden ones are included.
    /// </summary>
    public int GetCollectableAchievementsCount(bool otherUser = false)
    {
        int iCount = 0;
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return iCount;
        }

        foreach (KeyValuePair<int, Achievement> kvp in m_kAchievements)
        {
            if (kvp.Value.GetIsCollectable(otherUser))
            {
                iCount++;
            }   
        }
        return iCount;
    }

    /// <summary>
    /// Returns null before initialization and an empty new list for an unknown type. Otherwise it
    /// returns the stored group list itself, so changes to it affect later events.
    /// </summary>
    public List<Achievement> GetAchievementsGroup(Type eActionType)
    {
        List<Achievement> list = null;
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return list;
        }
        m_kAchievementsInGroups.TryGetValue(eActionType.Name, out list);

        if (list == null)
        {
            return new List<Achievement>();
        }
        return list;
    }

    /// <summary>
    /// Matches T's simple name against both the groups and the handlers. One shared handler
    /// instance is invoked once for each achievement in the group, in insertion order, with the
    /// same data dictionary.
    /// </summary>
    public void AchievementEvent<T>(Dictionary<string, object> data)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        List<Achievement> list = null;
        Type type = typeof(T);

        if (type == null)
        {
            return;
        }

        string strAchiType = type.Name;
        

        if (string.IsNullOrEmpty(strAchiType) || !m_kAchievementsInGroups.TryGetValue(strAchiType, out list) || list == null)
        {
            return;
        }
        AchievementFunction func = null;

        m_kActionTypeHandlers.TryGetValue(strAchiType, out func);
        if (func == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            Achievement achiToUpdate = list[i];
            func.Invoke(achiToUpdate, data);
        }
    }

    /// <summary>
    /// Achievement amount is in local amount,
    /// which means it must be already collected.
    /// </summary>
    public void AchievementUpdate(int ID, int iLocalAmount)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        if (m_kAchievements.ContainsKey(ID))
        {
            Achievement achi = m_kAchievements[ID];
            achi.Update(iLocalAmount, false);
        }
    }

    /// <summary>
    /// Clears every achievement's other-user state to -1 first, so levels missing from aList count
    /// as not reached. The given level ids are then applied without marking anything collectable. A
    /// null aList throws.
    /// </summary>
    public void SetUpAchievementsForOtherUser(List<int> aList)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        foreach (KeyValuePair<int, Achievement> achiKVP in m_kAchievements)
        {
            if (achiKVP.Value != null)
            {
                achiKVP.Value.OtherUserCompleted = -1;
                achiKVP.Value.OtherUserCollected = -1;
            }
        }

        for (int i = 0; i < aList.Count; i++)
        {
            if (m_kAchievementLevelToAchievements.ContainsKey(aList[i]))
            {
                m_kAchievementLevelToAchievements[aList[i]].SynchCompletionState(aList[i], false, true);
            }
        }
    }

    /// <summary>
    /// The list is new, but it holds the manager's own achievement objects.
    /// </summary>
    public List<Achievement> GetAchievementsListCopy(bool includeHidden = false)
    {
        List<Achievement> aList = new List<Achievement>();
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return aList;
        }
        foreach (KeyValuePair<int, Achievement> achiKVP in m_kAchievements)
        {
            if (includeHidden || !achiKVP.Value.hidden)
            {
                aList.Add(achiKVP.Value);
            }
        }
        SortAchiList(ref aList);
        return aList;
    }

    /// <summary>
    /// Needs ref because OrderBy builds a new list. OrderBy is stable, so ties keep the
    /// dictionary's enumeration order.
    /// </summary>
    void SortAchiList(ref List<Achievement> aList)
    {
        aList = aList.OrderBy(o => o.UISortingOrder).ToList();
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    /// <summary>
    /// Only raises the event. AchievementLevelUpResponse, keyed by the same level id, delivers the
    /// outcome back to the owning achievement.
    /// </summary>
    public void SendAchievementLevelUpRequest(Achievement achievement, int achiLevelId)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }
        
        if (OnAchievementLevelUpRequest != null)
        {
            OnAchievementLevelUpRequest(this, new AchievementEventArgs(achievement, achiLevelId));
        }
    }

    /// <summary>
    /// Level ids with no owning achievement are ignored.
    /// </summary>
    public void AchievementLevelUpResponse(int achiLevelId, bool success)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }

        if (m_kAchievementLevelToAchievements.ContainsKey(achiLevelId))
        {
            m_kAchievementLevelToAchievements[achiLevelId].LevelUpResponse(achiLevelId, success);
        }
    }


    public void SendAchievementLevelRewardCollectRequest(Achievement achievement, int achiLevelId)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }

        if (OnAchievementRewardCollectRequest != null)
        {
            OnAchievementRewardCollectRequest(this, new AchievementEventArgs(achievement, achiLevelId));
        }
    }

    /// <summary>
    /// The interface update is restarted even when the level id is unknown or success is false.
    /// </summary>
    public void AchievementLevelRewardCollect(int achiLevelId, bool success)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }

        if (m_kAchievementLevelToAchievements.ContainsKey(achiLevelId))
        {
            m_kAchievementLevelToAchievements[achiLevelId].RewardCollectedResponse(achiLevelId, success);
        }

        if (updateInterfaceCoroutine != null)
        {
            StopCoroutine(updateInterfaceCoroutine);
        }
        updateInterfaceCoroutine = StartCoroutine(UpdateInterfaceCoroutine());
    }

    /// <summary>
    /// The event args carry the default level id of 0, not the level argument.
    /// </summary>
    public void NotifyAchievementLevelUnlocked(Achievement achievement, int level)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }

        if (OnAchievementLeveledUp != null)
        {
            OnAchievementLeveledUp(this, new AchievementEventArgs(achievement));
        }
    }

    public void NotifyAchievementRewardCollected(Achievement achievement, int level)
    {
        if (!initialized)
        {
            Debug.LogWarning("Requested function while AchievementsManager is not initialized. Call Initialize function.");
            return;
        }

        if (OnAchievementRewardCollected != null)
        {
            OnAchievementRewardCollected(this, new AchievementEventArgs(achievement));
        }
    }

    /// <summary>
    /// Unlike the other notifiers, this one and NotifyAchievementUnlock run without the initialized
    /// check.
    /// </summary>
    public void NotifyAchievementProgress(Achievement achievement, string androidId, float progress, Action<bool> callback)
    {
        if (OnAchievementProgress != null)
        {
            OnAchievementProgress(this, new AchievementAndroidEventArgs(achievement, androidId, progress, callback));
        }
    }

    /// <summary>
    /// Unlock is reported as progress 100.
    /// </summary>
    public void NotifyAchievementUnlock(Achievement achievement, string androidId, Action<bool> callback)
    {
        if (OnAchievementUnlock != null)
        {
            OnAchievementUnlock(this, new AchievementAndroidEventArgs(achievement, androidId, 100.0f, callback));
        }
    }
}
