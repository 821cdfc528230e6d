/*
 * Runs delayed callbacks through one active instance. Static EnqueueJob adds an entry, Update
 * counts its wait time down, and the callback runs once the time is used up. Entries to drop are
 * gathered in removeEntries and pruned after each pass, so the list is never changed during
 * iteration. While no instance is enabled, enqueue calls are dropped and terminate calls return 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class TimedJobs : MonoBehaviour {
    private static TimedJobs instance = null;
    private List<BaseEntry> entries;
    private List<BaseEntry> removeEntries;




    /// <summary>
    /// The lists are created here, before OnEnable publishes the instance.
    /// </summary>
    private void Awake() {
        this.entries = new List<BaseEntry>();
        this.removeEntries = new List<BaseEntry>();
    }


    private void OnEnable() {
        if(instance != null) {
            Debug.LogWarning("More than one timed jobs are active at the same time.", this);
        }

        instance = this;
    }


    private void OnDisable() {
        instance = null;
    }


    private void Update() {
        float deltaTime = Time.deltaTime;

        // Count is re-read each pass, so a job enqueued by an executing action is visited in the
        // same frame and has this frame's delta subtracted at once.
        for(int i=0; i < this.entries.Count; i++) {
            this.entries[ i ].waitTime -= deltaTime;

            if(this.entries[ i ].waitTime <= 0F) {
                this.entries[ i ].Execute();
                this.removeEntries.Add( this.entries[ i ] );
            }
        }


        // A terminated job is only removed here, on the next Update.
        if(this.removeEntries.Count > 0) {
            for(int i=0; i < this.removeEntries.Count; i++) {
                this.entries.Remove( this.removeEntries[ i ] );
            }
            this.removeEntries.Clear();
        }
    }

    public static void EnqueueJob(string jobName, float waitTime, Action action) {
        if(instance != null) {
            BaseEntry newEntry = new EntryNoArgs( jobName, waitTime, action );
            instance.entries.Add(newEntry);
        }
    }


    public static void EnqueueJob<T>(string jobName, float waitTime, Action<T> action, T argument) {
        if(instance != null) {
            BaseEntry newEntry = new EntryOneArg<T>( jobName, waitTime, action, argument );
            instance.entries.Add(newEntry);
        }
    }
    
    /// <summary>
    /// Returns true if at least one job with this name was marked for removal.
    /// </summary>
    public static bool TerminateJob( string jobName ) {
        return TerminateJobs( jobName, 1 ) >= 1;
    }

    public static int TerminateJobs( string jobName ) {
        return TerminateJobs( jobName, int.MaxValue );
    }

    /// <summary>
    /// Marks up to limitCount jobs with this exact name, in enqueue order. With three jobs named
    /// the same and a limit of 2, the first two are marked. Jobs already marked are skipped, so
    /// they are not counted twice.
    /// </summary>
    public static int TerminateJobs( string jobName, int limitCount ) {
        if(instance != null) {
            int terminated = 0;

            for(int i=0; i < instance.entries.Count && limitCount > 0; i++) {
                if(instance.entries[ i ].jobName == jobName && !instance.removeEntries.Contains( instance.entries[ i ] )) {
                    instance.removeEntries.Add( instance.entries[ i ] );
                    
                    --limitCount;
                    ++terminated;
                }
            }

            return terminated;
        }

        return 0;
    }
    




    /// <summary>
    /// A pending job, holding its name and remaining wait time. Subclasses supply Execute, which
    /// skips a null action.
    /// </summary>
    private abstract class BaseEntry {
        public string jobName;
        public float waitTime;

        public BaseEntry( string jobName, float waitTime ) {
            this.jobName = jobName;
            this.waitTime = waitTime;
        }

        public abstract void Execute();
    }


    private class EntryNoArgs : BaseEntry {
        public Action action;

        public EntryNoArgs( string jobName, float waitTime, Action action ) : base( jobName, waitTime ) {
            this.action = action;
        }

        public override void Execute() {
            if(this.action != null) {
                this.action();
            }
        }
    }


    /// <summary>
    /// Keeps the argument from enqueue time and passes it to the action when the job runs.
    /// </summary>
    private class EntryOneArg<T> : BaseEntry {
        public Action<T> action;
        public T argument;

        public EntryOneArg( string jobName, float waitTime, Action<T> action, T argument ) : base( jobName, waitTime ) {
            this.action = action;
            this.argument = argument;
        }

        public override void Execute() {
            if(this.action != null) {
                this.action( this.argument );
            }
        }
    }
}
