// Stands in for MelonLoader's preferences: a small working replacement of MelonLoader, written
// from the mod's calls. Categories and typed entries live in memory; the host sets values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelonLoader
{
    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> Categories = new Dictionary<string, MelonPreferences_Category>();

        public static MelonPreferences_Category GetCategory(string identifier) =>
            identifier != null && Categories.TryGetValue(identifier, out var c) ? c : null;

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            var c = GetCategory(identifier);
            if (c == null) Categories[identifier] = c = new MelonPreferences_Category();
            return c;
        }

        // host: parses value into the entry's type; false when the category, the entry or the value is no good.
        public static bool Set(string category, string entry, string value)
        {
            var c = GetCategory(category);
            return c != null && c.Entries.TryGetValue(entry, out var e) && e.SetFrom(value);
        }
    }

    public class MelonPreferences_Category
    {
        internal readonly Dictionary<string, MelonPreferences_Entry> Entries = new Dictionary<string, MelonPreferences_Entry>();

        internal MelonPreferences_Category() { }

        // An entry made again keeps the value it has.
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name, string description)
        {
            if (Entries.TryGetValue(identifier, out var old) && old is MelonPreferences_Entry<T> same) return same;
            var e = new MelonPreferences_Entry<T>(default_value);
            Entries[identifier] = e;
            return e;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        internal abstract bool SetFrom(string text);
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(T value) { Value = value; }

        public T Value { get; private set; }

        internal override bool SetFrom(string text)
        {
            try
            {
                Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentNullException)
            {
                return false;
            }
        }
    }
}
