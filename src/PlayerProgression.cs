/*
 * Keeps a static dictionary of storybooks, each with its set of completed story names, all
 * lower-cased so that lookups ignore case. LoadProgression rebuilds the dictionary from a single
 * storage cell and SaveProgression writes it back, one storybook per line in the form
 * name:[story1,story2]. Queries treat stories ending in "-start" or "_party" as complete without
 * any record. SetStoryCompleted changes only memory until SaveProgression runs.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class PlayerProgression
{
    /// <summary>
    /// Holds lower-cased story names in insertion order; the Contains check before each Add keeps
    /// the entries unique.
    /// </summary>
    public class Storybook
    {
        private readonly string name;

        private System.Collections.Generic.List<string> completedStories = new System.Collections.Generic.List<string>();

        public Storybook(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// The name is lower-cased before the lookup, matching how SetStoryCompleted stores names.
        /// </summary>
        public bool HasCompletedStory(string storyName)
        {
            return completedStories.Contains(storyName.ToLower());
        }

        public void SetStoryCompleted(string storyName)
        {
            storyName = storyName.ToLower();
            if (!completedStories.Contains(storyName))
            {
                completedStories.Add(storyName);
            }
        }

        /// <summary>
        /// Replaces the contents with the names between the first '[' and the first ']'. For
        /// example, "[a,B,,a]" yields a and b, because empty entries are dropped and duplicates are
        /// skipped after lower-casing. Names are not trimmed, and input whose brackets are missing
        /// or out of order leaves the book empty.
        /// </summary>
        public void Parse(string progression)
        {
            completedStories.Clear();

            int ofs1 = progression.IndexOf('[');
            int ofs2 = progression.IndexOf(']');

            if (ofs1 >= 0 && ofs2 >= 0 && ofs1 < ofs2)
            {
                progression = progression.Substring(ofs1 + 1, ofs2 - ofs1 - 1);

                string[] stories = progression.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < stories.Length; ++i)
                {
                    SetStoryCompleted(stories[i]);
                }
            }
        }

        /// <summary>
        /// Writes the same bracketed, comma-separated form that Parse reads, for example [a,b]; an
        /// empty book writes [].
        /// </summary>
        public void Serialize(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < completedStories.Count; ++i)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }

                builder.Append(completedStories[i]);
            }

            builder.Append(']');
        }
    }

    #region Public Methods.

    /// <summary>
    /// Returns null for an unknown storybook. The name is lower-cased to match the dictionary keys.
    /// </summary>
    public static Storybook GetStorybookProgression(string storybookName)
    {
        Storybook sp;

        if (storybooks.TryGetValue(storybookName.ToLower(), out sp))
        {
            return sp;
        }

        return null;
    }

    /// <summary>
    /// The suffix checks are case-sensitive and run before any lookup, so these stories count as
    /// complete even when no storybook exists.
    /// </summary>
    public static bool HasCompletedStory(string storybookName, string storyName)
    {
        if (storyName.EndsWith("-start"))
        {
            // NOTE: Introduction story should always be considered complete.
            return true;
        }
        // If the story is a character party, consider it completed.
        if (storyName.EndsWith("_party"))
        {
            return true;
        }

        Storybook sp = GetStorybookProgression(storybookName);
        if (sp != null)
        {
            return sp.HasCompletedStory(storyName);
        }

        return false;
    }

    /// <summary>
    /// Creates the storybook on demand, so marking a story never fails for a new book name.
    /// </summary>
    public static void SetStoryCompleted(string storybookName, string storyName)
    {
        Storybook sp = GetOrCreateStorybookProgression(storybookName);
        if (sp != null)
        {
            sp.SetStoryCompleted(storyName);
        }
    }

    #endregion

    #region Internal Data.

    private const string StorageCellKey = "player_progress";

    // The main dictionary to store all Storybook completion.
    static Dictionary<string, Storybook> storybooks = new Dictionary<string, Storybook>();

    #endregion

    #region Private Methods.

    private static Storybook GetOrCreateStorybookProgression(string storybookName)
    {
        Storybook sp = GetStorybookProgression(storybookName);
        if (sp == null)
        {
            storybookName = storybookName.ToLower();
            sp = new Storybook(storybookName);
            storybooks[storybookName] = sp;
        }

        return sp;
    }

    // Loads the player's progression state from the local data storage.
    public static void LoadProgression()
    {
        // Cleared first so that a missing storage cell leaves no progress at all, rather than
        // stale entries.
        storybooks.Clear();

        string playerProgress;
        if (Storage.TryGetCellDataString(StorageCellKey, out playerProgress))
        {
            string[] lines = playerProgress.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < lines.Length; ++i)
            {
                int colonIndex = lines[i].IndexOf(':');
                // A colon at index 0 or no colon at all skips the line. If a name appears on
                // several lines, the last line wins.
                if (colonIndex > 0)
                {
                    string storybookName = lines[i].Substring(0, colonIndex).Trim().ToLower();
                    string storyProgress = lines[i].Substring(colonIndex + 1);

                    Storybook sb = new Storybook(storybookName);
                    sb.Parse(storyProgress);

                    storybooks[storybookName] = sb;
                }
            }
        }
    }

    public static void SaveProgression()
    {
        StringBuilder sb = new StringBuilder();

        // Counts the books written so far, so that a newline goes between lines and never after
        // the last one.
        int storybookCount = 0;

        foreach (KeyValuePair<string, Storybook> entry in storybooks)
        {
            if (storybookCount > 0)
            {
                sb.Append('\n');
            }

            sb.Append(entry.Key);
            sb.Append(':');
            entry.Value.Serialize(sb);
            ++storybookCount;
        }

        // Synchronization is queued only when Upload returns true and the storage does not already
        // report itself synchronized.
        if (Storage.Upload(StorageCellKey, sb) && !Storage.IsSynchronized) 
        { 
            Storage.QueueSynchronize();
        }
    }

    #endregion
}
