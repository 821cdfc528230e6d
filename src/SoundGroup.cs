/*
 * Scales each component's AudioSources by named group volumes kept in a static registry, and
 * lowers the other groups while a prioritized exclusive sound plays. Each enabled instance joins
 * the Group found or created under groupName. A group volume change pushes the instance volume
 * times the group volume times the group volumeMod to every member, multiplied again by each
 * source's volume captured in Awake. Play with group priority above zero either makes the instance
 * exclusive, lowering volumeMod on lower-priority groups, or leaves it waiting. When exclusive
 * playback ends, waiting instances of the highest priority take over, or a job under
 * ExclusiveJobName later restores every volumeMod to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SoundGroup : MonoBehaviour {
    /// <summary>
    /// Name under which TempResetGroupVolumes is queued in OnStopExclusive and terminated in Play
    /// when a new exclusive sound starts.
    /// </summary>
    private const string ExclusiveJobName = "ResetExclusiveSound";

    /// <summary>
    /// Shared state for one group name: its volume, an extra volumeMod multiplier used for
    /// exclusive lowering, a priority, and the instances registered to it.
    /// </summary>
    private class Group {
        private string name;
        private int priority;
        private List<SoundGroup> instances;
        private float volume = 1f;
        private float volumeMod = 1f;
        private int interpolateIndex = -1;
        private int modInterpolateIndex = -1;

        public Group(string name, float volume, int priority) {
            this.name = name;
            this.volume = volume;
            this.volumeMod = 1f;
            this.priority = priority;
            instances = new List<SoundGroup>();
        }


        public string Name {
            get { return name; }
        }

        /// <summary>
        /// Effective volume that instances receive, e.g. volume 0.8 with volumeMod 0.2 gives 0.16.
        /// </summary>
        public float Volume {
            get { return volume * volumeMod; }
        }

        public float UnscaledVolume {
            get { return volume; }
        }

        public float VolumeMod {
            get { return volumeMod; }
        }

        public int Priority {
            get { return priority; }
        }

        /// <summary>
        /// Token for the running volume interpolation. Each new routine increments it and runs only
        /// while it still matches, and -1 means none is running.
        /// </summary>
        public int InterpolateIndex {
            get { return interpolateIndex; }
            set { interpolateIndex = value; }
        }

        /// <summary>
        /// Same token scheme as InterpolateIndex, but for volumeMod fades. Incrementing it stops
        /// whichever fade is running.
        /// </summary>
        public int ModInterpolateIndex {
            get { return modInterpolateIndex; }
            set { modInterpolateIndex = value; }
        }

        public void AddInstance(SoundGroup instance) {
            instances.Add(instance);
        }

        public void RemoveInstance(SoundGroup instance) {
            instances.Remove(instance);
        }

        public void SetVolume(float volume) {
            this.volume = Mathf.Clamp01(volume);
            UpdateVolumes();
        }

        public void SetVolumeMod(float volumeMod) {
            this.volumeMod = Mathf.Clamp01(volumeMod);
            UpdateVolumes();
        }

        /// <summary>
        /// Recomputes each member's source volumes from its own volume field. For example, instance
        /// volume 0.5, group volume 0.8 and mod 0.2 give 0.08 times each awake volume.
        /// </summary>
        private void UpdateVolumes() {
            float volumeMulti = volume*volumeMod;
            for (int i = 0; i < instances.Count; i++) {
                instances[i].SetVolume(instances[i].volume*volumeMulti);
            }
        }

        public void SetPriority(int priority) {
            // Kept within 0 to 255. Priority 0 keeps a group out of exclusive handling altogether.
            this.priority = Mathf.Clamp(priority, 0, 255);
        }

        public void Stop() {
            for (int i = 0; i < instances.Count; i++) {
                instances[i].Stop();
            }
        }

        /// <summary>
        /// Accumulates the waiting instances of the highest priority seen so far across calls. A
        /// higher group priority clears the list, and an equal one appends. For example, a
        /// priority-3 group with one waiting instance followed by a priority-5 group with two
        /// leaves maxExclusivePrio at 5 and only those two in the list.
        /// </summary>
        public void CollectWaitingExclusive(List<SoundGroup> sounds, ref int maxExclusivePrio) {
            foreach (SoundGroup s in instances) {
                if (s.isWaitingExclusive) {
                    if (priority > maxExclusivePrio) {
                        maxExclusivePrio = priority;
                        sounds.Clear();
                        sounds.Add(s);
                    }
                    else if (priority == maxExclusivePrio) {
                        sounds.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Only instances whose isExclusive differs from enabled change. Turning exclusivity off
        /// moves an instance to waiting and lowers the static exclusivePlayingCount by one per
        /// instance.
        /// </summary>
        public void SetExclusive(bool enabled) {
            for (int i = 0; i < instances.Count; i++) {
                if (enabled != instances[i].isExclusive) {
                    instances[i].isExclusive = enabled;
                    instances[i].isWaitingExclusive = !enabled;
                    if (!enabled)
                        exclusivePlayingCount--;
                }
            }
        }
    }

    /// <summary>
    /// Sources to control. When empty, every AudioSource in the children is used instead.
    /// </summary>
    public AudioSource[] manualRegister;
    public string groupName = "global";
    public bool checkForStopped = true;
    [SerializeField]
    private float volume = 1f;

    private SoundGroup.Group registeredGroup;
    /// <summary>
    /// Each source's volume as read in Awake. It is the base that all later volume settings
    /// multiply, and it must line up index for index with audioSources.
    /// </summary>
    private float[] awakeVolumes;
    private AudioSource[] audioSources;

    private bool isExclusive;
    private bool isWaitingExclusive;

    private bool isQuitting;

    public float Volume {
        get { return volume; }
        // Applies the clamped value at once using the group's effective volume.
        set {
            volume = Mathf.Clamp01(value);
            float groupVol = GetGroupVolume(groupName);
            SetVolume(volume * groupVol);
        }
    }

    /// <summary>
    /// Makes Awake load the settings resource only once per run, for the first instance.
    /// </summary>
    private static bool hasLoadedSettings = false;

    private static Dictionary<string, SoundGroup.Group> s_groups = new Dictionary<string, SoundGroup.Group>();

    /// <summary>
    /// Names of the groups spared from lowering during the current exclusive playback, or null when
    /// none is active.
    /// </summary>
    private static List<string> temporaryVolGroups = null;
    private static float temporaryVolume = 1f;

    /// <summary>
    /// Priority of the current exclusive sounds, or -1 when none. exclusivePlayingCount counts the
    /// instances playing exclusively at that priority.
    /// </summary>
    private static int exclusivePrio = -1;
    private static int exclusivePlayingCount = 0;
    private static float exclusiveIdleTime = 0.2f;
    private static float exclusiveOtherVolume = 0.2f;
    private static float exclusiveOtherFadeTime = 0f;
    private static float exclusiveOtherResetTime = 0f;

    public static float ExclusiveIdleTime {
        get { return exclusiveIdleTime; }
        set { exclusiveIdleTime = Mathf.Max(value, 0f); }
    }

    public static float ExclusiveOtherVolume {
        get { return exclusiveOtherVolume; }
        set { exclusiveOtherVolume = Mathf.Clamp01(value); }
    }

    public static float ExclusiveOtherFadeTime {
        get { return exclusiveOtherFadeTime; }
        set { exclusiveOtherFadeTime = Mathf.Max(value, 0f); }
    }

    public static float ExclusiveOtherResetTime {
        get { return exclusiveOtherResetTime; }
        set { exclusiveOtherResetTime = Mathf.Max(value, 0f); }
    }

    private void Awake() {
        if (!hasLoadedSettings) {
            hasLoadedSettings = true;
            Reload();
        }
        // Both branches record the sources' current volumes so that group scaling never compounds
        // on top of earlier scaling.
        if (manualRegister == null || manualRegister.Length == 0) {
            audioSources = GetComponentsInChildren<AudioSource>();
            if (audioSources != null && audioSources.Length > 0) {
                awakeVolumes = new float[audioSources.Length];
                for (int i = 0; i < audioSources.Length; i++) {
                    awakeVolumes[i] = audioSources[i].volume;
                }
            }
        }
        else {
            audioSources = manualRegister;
            awakeVolumes = new float[audioSources.Length];
            for (int i = 0; i < audioSources.Length; i++) {
                awakeVolumes[i] = audioSources[i].volume;
            }
        }
    }

    private void OnEnable() {
        RegisterGroup();
    }

    private void OnApplicationQuit() {
        isQuitting = true;
    }

    private void OnDisable() {
        // Skipped after OnApplicationQuit, so shutting down does not hand exclusivity over or
        // start volume resets.
        if (!isQuitting && isExclusive) {
            OnStopExclusive();
        }
        if (registeredGroup != null) {
            registeredGroup.RemoveInstance(this);
            registeredGroup = null;
        }
    }

    /// <summary>
    /// Polls only exclusive instances. Once none of their sources is playing, exclusivity is
    /// released.
    /// </summary>
    private void Update() {
        if (checkForStopped && isExclusive) {
            bool isStopped = true;
            for (int i = 0; i < audioSources.Length; i++) {
                if (audioSources[i].isPlaying) {
                    isStopped = false;
                    break;
                }
            }
            if (isStopped) {
                OnStopExclusive();
            }
        }
    }

    public void RegisterGroup() {
        // Leaves any previous group first, so the instance is never registered in two groups or
        // twice in one.
        if (registeredGroup != null) {
            registeredGroup.RemoveInstance(this);
            registeredGroup = null;
        }
        registeredGroup = GetGroup(groupName);
        // Applies the group's current effective volume before joining, since later changes arrive
        // only through the group.
        SetVolume(volume*registeredGroup.Volume);
        registeredGroup.AddInstance(this);
    }

    public void Play() {
        // Falls back to a lookup, which creates the group with priority 0 if the name is new.
        int grpPrio = registeredGroup != null ? registeredGroup.Priority : GetGroupPriority(groupName);
        if (grpPrio > 0) {
            if (grpPrio >= exclusivePrio) {
                // With no exclusive sound playing, a pending reset job is dropped so it cannot
                // restore volumes under the new exclusive sound.
                if (exclusivePlayingCount == 0)
                    TimedJobs.TerminateJobs(ExclusiveJobName);
                // An equal priority joins the running exclusive set, and the other groups are
                // already lowered. For example, with exclusivePrio 2, a priority-2 sound only
                // raises the count, while a priority-4 sound sets exclusivePrio to 4 and lowers
                // every group below 4.
                bool connectedExclusive = grpPrio == exclusivePrio;
                exclusivePrio = grpPrio;
                exclusivePlayingCount++;
                isExclusive = true;
                isWaitingExclusive = false;
                if (!connectedExclusive) {
                    TempSetGroupVolumes(exclusiveOtherVolume, exclusivePrio);
                }
            }
            else {
                // A lower priority plays normally but waits. It can become exclusive in
                // ResetExclusiveStatus once the current exclusive sounds stop.
                isExclusive = false;
                isWaitingExclusive = true;
            }
        }
        else {
            isExclusive = false;
            isWaitingExclusive = false;
        }
        for (int i = 0; i < audioSources.Length; i++) {
            audioSources[i].Play();
        }
    }

    public void Stop() {
        for (int i = 0; i < audioSources.Length; i++) {
            audioSources[i].Stop();
        }
    }

    /// <summary>
    /// Every lookup by an unknown name adds a group with volume 1 and priority 0, so getters also
    /// grow the registry.
    /// </summary>
    private static Group GetGroup(string groupName) {
        Group group;
        if (!s_groups.TryGetValue(groupName, out group)) {
            group = new Group(groupName, 1f, 0);
            s_groups.Add(groupName, group);
        }
        return group;
    }

    public static float GetGroupVolume(string groupName) {
        Group group = GetGroup(groupName);
        return group.Volume;
    }

    public static float GetGroupUnscaledVolume(string groupName) {
        Group group = GetGroup(groupName);
        return group.UnscaledVolume;
    }

    public static void SetGroupVolume(string groupName, float groupVolume) {
        Group group = GetGroup(groupName);
        // Setting the token to -1 makes a running volume interpolation for this group stop on its
        // next step.
        group.InterpolateIndex = -1;
        group.SetVolume(groupVolume);
    }

    public static void InterpolateSetGroupVolume(string groupName, float groupVolume, float interpolateTime) {
        Group group = GetGroup(groupName);
        // Interpolates from the unscaled volume toward the target. volumeMod is left alone and
        // still applies on top.
        GlobalFarmManagers.RunCoroutine(InterpolateGroupVolumeRoutine(group, group.UnscaledVolume, groupVolume, interpolateTime));
    }

    /// <summary>
    /// Steps the volume once per frame by elapsed time over the total. For example, time 0.5 with
    /// 0.1-second frames sets t = 0, 0.2, 0.4, 0.6 and 0.8, then writes toVolume exactly. When time
    /// is 0 or less the loop is skipped and the target is set at once.
    /// </summary>
    private static IEnumerator InterpolateGroupVolumeRoutine(Group group, float fromVolume, float toVolume, float time) {
        float timer = 0f;
        // Starting a routine invalidates any earlier one on the same group, so the newest
        // interpolation wins.
        int ourInterpolateIndex = ++group.InterpolateIndex;
        while (timer < time) {
            if (group.InterpolateIndex != ourInterpolateIndex)
                yield break;
            float t = timer / time;
            group.SetVolume(Mathf.Lerp(fromVolume, toVolume, t));
            timer += Time.deltaTime;
            yield return null;
        }
        if (group.InterpolateIndex != ourInterpolateIndex)
            yield break;
        group.SetVolume(toVolume);
        // Resets the token so the next routine starts again from 0.
        group.InterpolateIndex = -1;
    }

    private static IEnumerator InterpolateGroupVolumeModRoutine(Group group, float fromVolumeMod, float toVolumeMod, float time) {
        float timer = 0f;
        int ourInterpolateIndex = ++group.ModInterpolateIndex;
        while (timer < time) {
            if (group.ModInterpolateIndex != ourInterpolateIndex)
                yield break;
            float t = timer / time;
            group.SetVolumeMod(Mathf.Lerp(fromVolumeMod, toVolumeMod, t));
            timer += Time.deltaTime;
            yield return null;
        }
        if (group.ModInterpolateIndex != ourInterpolateIndex)
            yield break;
        group.SetVolumeMod(toVolumeMod);
        group.ModInterpolateIndex = -1;
    }

    /// <summary>
    /// Groups with priority at or above exceptPrio are recorded and left alone. Every other group
    /// has its exclusive instances turned into waiting ones and its volumeMod lowered to the
    /// clamped value. For example, with value 0.2 and exceptPrio 3, groups of priority 0 to 2 play
    /// at 0.2 times their volume.
    /// </summary>
    private static void TempSetGroupVolumes(float groupVolume, int exceptPrio) {
        groupVolume = Mathf.Clamp01(groupVolume);
        temporaryVolume = groupVolume;
        temporaryVolGroups = new List<string>();
        foreach (KeyValuePair<string, Group> kv in s_groups) {
            if (kv.Value.Priority >= exceptPrio) {
                temporaryVolGroups.Add(kv.Key);
            }
        }
        foreach (KeyValuePair<string, Group> kv in s_groups) {
            if (!temporaryVolGroups.Contains(kv.Key)) {
                kv.Value.SetExclusive(false);
                if (exclusiveOtherFadeTime > 0f) {
                    // A fade starts only when the mod actually changes. Starting it cancels any
                    // running fade through the token increment.
                    if (kv.Value.VolumeMod != temporaryVolume) {
                        GlobalFarmManagers.RunCoroutine(
                                InterpolateGroupVolumeModRoutine(kv.Value, kv.Value.VolumeMod, temporaryVolume,
                                        exclusiveOtherFadeTime));
                    }
                }
                else {
                    // Cancels any running mod fade so it cannot overwrite the immediate value.
                    kv.Value.ModInterpolateIndex++;
                    kv.Value.SetVolumeMod(groupVolume);
                }
            }
        }
    }

    /// <summary>
    /// Brings every lowered group's volumeMod back to 1, fading over exclusiveOtherResetTime when
    /// it is positive, and ends the temporary lowering state.
    /// </summary>
    private static void TempResetGroupVolumes() {
        foreach (KeyValuePair<string, Group> kv in s_groups) {
            if (kv.Value.VolumeMod != 1f) {
                if (exclusiveOtherResetTime > 0f) {
                    GlobalFarmManagers.RunCoroutine(
                            InterpolateGroupVolumeModRoutine(kv.Value, kv.Value.VolumeMod, 1f,
                                    exclusiveOtherResetTime));
                }
                else {
                    kv.Value.ModInterpolateIndex++;
                    kv.Value.SetVolumeMod(1f);
                }
            }
        }
        temporaryVolume = 1f;
        if (temporaryVolGroups != null) {
            temporaryVolGroups.Clear();
            temporaryVolGroups = null;
        }
    }

    public static int GetGroupPriority(string groupName) {
        Group group = GetGroup(groupName);
        return group.Priority;
    }

    public static void SetGroupPriority(string groupName, int groupPriority) {
        Group group = GetGroup(groupName);
        group.SetPriority(groupPriority);
    }

    public static void StopGroup(string groupName) {
        Group group = GetGroup(groupName);
        group.Stop();
    }

    /// <summary>
    /// Returns a copy of the registered names, including groups created implicitly by lookups.
    /// </summary>
    public static string[] GetGroups() {
        string[] gs = new string[s_groups.Count];
        s_groups.Keys.CopyTo(gs, 0);
        return gs;
    }

    public static void RemoveGroup(string groupName) {
        // Instances already registered keep their reference to the removed Group object. A later
        // lookup of the name creates a new one.
        s_groups.Remove(groupName);
    }

    public static void Reload() {
        // Reads the SoundGroups text asset under Resources/Settings. Nothing changes if the asset
        // is missing.
        TextAsset settings = Resources.Load("Settings/SoundGroups", typeof (TextAsset)) as TextAsset;
        if (settings != null) {
            Reload(settings.text);
        }
    }

    public static void Reload(string settings) {
        // Replaces the registry. Instances registered earlier still refer to the old Group objects
        // until RegisterGroup runs again.
        s_groups.Clear();

        // Only exclusiveOtherVolume gets its default back up front. The other exclusive settings
        // keep their values unless a line sets them.
        exclusiveOtherVolume = 0.2f;
        foreach (string line in settings.Split('\n')) {
            if (!string.IsNullOrEmpty(line)) {
                string[] data = line.Split(':');
                // A three-part line is name:volume:priority, e.g. "music:0.8:2". Volume is parsed
                // with the invariant culture, priority with the current one, and both must parse
                // for either to be applied.
                if (data.Length == 3) {
                    string groupName = data[0];
                    float groupVolume;
                    if (
                            float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out groupVolume)) {
                        int groupPrio;
                        if (int.TryParse(data[2], out groupPrio)) {
                            SetGroupVolume(groupName, groupVolume);
                            SetGroupPriority(groupName, groupPrio);
                        }
                        else {
                            Debug.LogWarning("Failed to parse priority from group settings: " + data[2]);
                        }
                    }
                    else {
                        Debug.LogWarning("Failed to parse volume from group settings: " + data[1]);
                    }
                }
                else if (data.Length == 2) {
                    switch (data[0]) {
                        case "exclusiveIdleTime":
                            if (
                                    float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                            out exclusiveIdleTime)) {
                                exclusiveIdleTime = Mathf.Clamp01(exclusiveIdleTime);
                            }
                            else {
                                exclusiveIdleTime = 0.2f;
                                Debug.LogWarning("Failed to parse exclusiveIdleTime from group settings: " + data[1]);
                            }
                            break;
                        case "exclusiveOtherVolume":
                            if (
                                    float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                            out exclusiveOtherVolume)) {
                                exclusiveOtherVolume = Mathf.Clamp01(exclusiveOtherVolume);
                            }
                            else {
                                exclusiveOtherVolume = 0.2f;
                                Debug.LogWarning("Failed to parse exclusiveOtherVolume from group settings: " + data[1]);
                            }
                            break;
                        case "exclusiveOtherFadeTime":
                            if (
                                    float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                            out exclusiveOtherFadeTime)) {
                                exclusiveOtherFadeTime = Mathf.Clamp01(exclusiveOtherFadeTime);
                            }
                            else {
                                exclusiveOtherFadeTime = 0f;
                                Debug.LogWarning("Failed to parse exclusiveOtherFadeTime from group settings: " + data[1]);
                            }
                            break;
                        case "exclusiveOtherResetTime":
                            if (
                                    float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                            out exclusiveOtherResetTime)) {
                                exclusiveOtherResetTime = Mathf.Clamp01(exclusiveOtherResetTime);
                            }
                            else {
                                exclusiveOtherResetTime = 0f;
                                Debug.LogWarning("Failed to parse exclusiveOtherResetTime from group settings: " + data[1]);
                            }
                            break;
                        default:
                            Debug.LogWarning("Found invalid setting type in group settings: " + data[0]);
                            break;
                    }
                }
                else {
                    Debug.LogWarning("Found invalid line in group settings: " + line);
                }
            }
        }
    }

    /// <summary>
    /// Sets each source to its awake volume times the given factor.
    /// </summary>
    private void SetVolume(float volume) {
        for (int i = 0; i < audioSources.Length; i++) {
            audioSources[i].volume = awakeVolumes[i] * volume;
        }
    }

    /// <summary>
    /// Acts once per exclusive period. The count drops only if the group's priority still equals
    /// exclusivePrio. At zero, waiting sounds are promoted if any exist, and otherwise
    /// TempResetGroupVolumes is queued under ExclusiveJobName with exclusiveIdleTime.
    /// </summary>
    private void OnStopExclusive() {
        if (isExclusive) {
            isExclusive = false;
            int grpPrio = registeredGroup != null ? registeredGroup.Priority : GetGroupPriority(groupName);
            if (exclusivePrio == grpPrio) {
                exclusivePlayingCount--;
                if (exclusivePlayingCount == 0) {
                    if (!ResetExclusiveStatus()) {
                        TimedJobs.EnqueueJob(ExclusiveJobName, exclusiveIdleTime, TempResetGroupVolumes);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Promotes the waiting instances of the highest-priority group above 0 to exclusive, makes
    /// their priority the new exclusivePrio with a count equal to their number, and lowers the
    /// groups below it. It returns false, leaving exclusivePrio at -1 and the count at 0, when
    /// nothing is waiting.
    /// </summary>
    private bool ResetExclusiveStatus() {
        int maxExclusivePrio = -1;
        List<SoundGroup> maxExclusiveSounds = new List<SoundGroup>();
        foreach (KeyValuePair<string, Group> kv in s_groups) {
            if (kv.Value.Priority > 0) {
                kv.Value.CollectWaitingExclusive(maxExclusiveSounds, ref maxExclusivePrio);
            }
        }
        if (maxExclusivePrio >= 0) {
            temporaryVolGroups = new List<string>();
            foreach (KeyValuePair<string, Group> kv in s_groups) {
                if (kv.Value.Priority >= maxExclusivePrio) {
                    temporaryVolGroups.Add(kv.Key);
                }
            }
        }
        else {
            temporaryVolGroups = null;
        }
        exclusivePrio = maxExclusivePrio;
        exclusivePlayingCount = 0;
        if (maxExclusivePrio >= 0) {
            foreach (SoundGroup g in maxExclusiveSounds) {
                g.isExclusive = true;
                g.isWaitingExclusive = false;
                exclusivePlayingCount++;
            }
            TempSetGroupVolumes(exclusiveOtherVolume, exclusivePrio);
            return true;
        }
        return false;
    }
}
