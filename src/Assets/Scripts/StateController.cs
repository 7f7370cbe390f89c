/*
 * Polls each condition on every Update, in the order they were added, and runs the matching action
 * only when the value changes. The caller has to call Update itself, for example once a frame.
 */
using System;
using System.Collections.Generic;

// Calls whenTrue or whenFalse each time a condition's value differs from the one last seen.
public class StateController
{
    private class Entry
    {
        public Func<bool> condition;
        public Action whenTrue;
        public Action whenFalse;
        /// <summary>
        /// Null until the first Update, so that first call always runs whenTrue or whenFalse for
        /// every entry.
        /// </summary>
        public bool? lastValue;
    }

    private List<Entry> entries = new List<Entry>();

    public void Add(Func<bool> condition, Action whenTrue, Action whenFalse)
    {
        entries.Add(new Entry { condition = condition, whenTrue = whenTrue, whenFalse = whenFalse });
    }

    public void Update()
    {
        foreach (Entry entry in entries)
        {
            bool value = entry.condition();
            if (entry.lastValue != value)
            {
                entry.lastValue = value;
                if (value)
                {
                    entry.whenTrue();
                }
                else
                {
                    entry.whenFalse();
                }
            }
        }
    }
}
