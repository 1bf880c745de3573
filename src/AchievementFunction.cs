using System.Collections.Generic;

/// <summary>
/// Basic achievement function.
/// Override this class to create any custom achievement function
/// and change default behaviour throw the base functions.
/// </summary>
public class AchievementFunction
{
    /// <summary>
    /// Signature every handler follows: the achievement being updated plus the event payload, which
    /// may be null.
    /// </summary>
    public delegate void GenericAchiFunction(Achievement pAchi, Dictionary<string, object> data);

    /// <summary>
    /// Bound to OnAchievementUpdate in the constructor, so overrides of that method are what Invoke
    /// ends up calling.
    /// </summary>
    private GenericAchiFunction m_pFunction;

    public AchievementFunction()
    {
        m_pFunction = OnAchievementUpdate;
    }

    /// <summary>
    /// Function invoked by AchievementManager when certain event is thrown.
    /// </summary>
    public void Invoke(Achievement pAchi, Dictionary<string, object> data)
    {
        if (m_pFunction != null)
        {
            m_pFunction.Invoke(pAchi, data);
        }
    }

    /// <summary>
    /// Function invoked when certain event is thrown.
    /// </summary>
    public virtual void OnAchievementUpdate(Achievement pAchi, Dictionary<string, object> data)
    {
        // A null payload is dropped here, so ComputeStep overrides may assume data is not null.
        if (data != null)
        ComputeStep(pAchi, data);
    }

    /// <summary>
    /// Function invoked when certain event is thrown after receiving valid data.
    /// </summary>
    protected virtual void ComputeStep(Achievement pAchi, Dictionary<string, object> data)
    {
        pAchi.Compute(data);
    }

    /// <summary>
    /// Used for first run, in case the values of the achievements are already changed without
    /// throwing an event (for example for achievements which depend on total level, or other
    /// data which can be initialized while disconnected),
    /// this function is called immediately after the AchievementsManager is initialized.
    /// 
    /// Return true if the AchievementFunction doesn't need to be called again for first run,
    /// and the function is safe to be removed from AchievementsManager front running functions list.
    /// </summary>
    public virtual bool ThrowEventsForBackwardCompatibility()
    {
        // The default reports that no first run work is needed, so the manager drops this handler
        // on its first pass.
        return true;
    }

    /// <summary>
    /// Goes through the manager by ID, so an achievement that was not registered in Initialize is
    /// ignored.
    /// </summary>
    protected void UpdateAchievement(Achievement pAchi, int iLocalAmount)
    {
        AchievementsManager.Instance.AchievementUpdate(pAchi.ID, iLocalAmount);
    }
}
