/*
 * Base loading screen that blends a time-based progress estimate with the average progress of its
 * registered loaders, and writes the result to a fill sprite each frame. Adding loaders raises the
 * estimated total duration and restarts the clock. GetProgress never returns a value lower than
 * one it has already returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingMenu : GWMenu
{

    public UISprite ProgressSprite;

    public List<GWLoader> Loaders
    {
        get;
        set;
    }
    public float EstimatedDuration
    {
        get;
        set;
    }
    public float StartTime
    {
        get;
        set;
    }
    public float MostRecentProgress
    {
        get;
        set;
    }

    protected virtual void Start()
    {
        StartTime = Time.realtimeSinceStartup;
    }

    protected virtual void Update()
    {
        float progress = GetProgress();
        if(ProgressSprite != null)
            ProgressSprite.fillAmount = progress;
    }

    public void AddLoader(GWLoader loader)
    {
        GWLoader[] loaders = {loader};
        AddLoaders(loaders);
    }

    /// <summary>
    /// Appends the loaders and adds each one's estimated duration to the running total. The clock
    /// restarts, so elapsed time is measured from the latest addition.
    /// </summary>
    public void AddLoaders(IEnumerable<GWLoader> loaders)
    {
        if(this.Loaders == null)
        {
            Loaders = new List<GWLoader>();
        }
        Loaders.AddRange(loaders);
        foreach(GWLoader a in loaders)
            this.EstimatedDuration += a.EstimatedDuration;
        this.StartTime = Time.realtimeSinceStartup;
    }

    public float GetProgress()
    {
        float estimatedProgress = this.GetEstimatedProgress();
        float progress = this.GetActualProgress();

        // If actual progress is ahead of the estimate, StartTime moves by the gap divided by the
        // duration. If the estimate is more than 0.5 ahead of actual progress, the duration grows
        // by 0.75 s and the estimate is recomputed with it.
        if(progress > estimatedProgress)
        {
            this.StartTime += (progress-estimatedProgress)/this.EstimatedDuration;
        }
        else
            if(estimatedProgress > progress + 0.5f)
        {
            this.EstimatedDuration += 0.75f;
            estimatedProgress = this.GetEstimatedProgress();
        }
        float ret = Mathf.Max(estimatedProgress, progress);
        // Clamps to the highest value returned so far, so the bar never moves backwards.
        if(ret < this.MostRecentProgress)
            ret = this.MostRecentProgress;
        this.MostRecentProgress = ret;
        return this.MostRecentProgress;
    }

    public float GetEstimatedProgress()
    {
        // A duration under 0.1 s counts as complete. Otherwise the result is elapsed time over
        // duration, with no cap at 1; for example, 6 s elapsed of 4 s gives 1.5.
        return this.EstimatedDuration < 0.1f ? 1 : ((Time.realtimeSinceStartup-this.StartTime)/this.EstimatedDuration);
    }

    public float GetActualProgress()
    {

        // With no loaders the result is 1. Otherwise every loader counts equally; for example,
        // progress of 0.2 and 1.0 averages to 0.6.
        if(Loaders == null || Loaders.Count == 0)
            return 1f;
        float totalProgress = 0f;
        

        int totalWeight = 0;
        for(int i = 0; i < Loaders.Count; i++)
        {
            GWLoader loader = Loaders[i];
            totalProgress += loader.LoadingProgress;
            totalWeight++;

        }
        return totalProgress / totalWeight;
    }
}//LoadingMenu
