/*
 * Holds named string tables for localization in a lazily created singleton. AddTable parses text
 * made of one "id,text" pair per line into a LocalizationTable and puts it at the front of the
 * list. LocalizeString then searches the tables from newest to oldest and returns the first match.
 * Ids found in no table come back wrapped in exclamation marks. A table can only be replaced by
 * removing it by name and adding it again.
 */
#define ENABLE_LOGGING

using System.Collections.Generic;
using System;

namespace Dalnorex.Utility
{
    public class LocalizationTable
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set{ _name = value; }
        }

        private Dictionary<string, string> _entries;
        public Dictionary<string, string> Entries
        {
            get{ return _entries; }
            set{ _entries = value; }
        }

        /// <summary>
        /// Starts with an empty dictionary so AddTable can fill it without a null check.
        /// </summary>
        public LocalizationTable()
        {
            Entries = new Dictionary<string, string>();
        }
    }

    public class LocalizationMgr
    {
        //------------------------------------------------------------------------
        private List<LocalizationTable> _locTables;

        //------------------------------------------------------------------------
        private static LocalizationMgr _instance;
        /// <summary>
        /// Creates the single instance on first read; the constructor is private, so this getter is
        /// the only way to obtain one.
        /// </summary>
        public static LocalizationMgr instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocalizationMgr();
                }

                return _instance;
            }
        }

        //------------------------------------------------------------------------
        public static bool Exists()
        {
            // True only once instance has been read, so callers can check for the manager without
            // creating it.
            return _instance != null;
        }


        //------------------------------------------------------------------------
        private LocalizationMgr()
        {
            _locTables = new List<LocalizationTable>();
        }

        //------------------------------------------------------------------------
        public void AddTable(string name, string loc_table)
        {
            // A table already present under the same name wins; the new data is neither parsed nor
            // merged.
            var table = FindTable(name);
            if (table != null)
            {
                MelravikDebug.Trace("LocalizationMgr::AddTable(" + name + ") - Table already exists");
                return;
            }

            MelravikDebug.Trace("LocalizationMgr::AddTable(" + name + ")");

            LocalizationTable newTable = new LocalizationTable();
            newTable.Name = name;

            // loop through all lines of the data
            var lines = loc_table.Split('\n');
            foreach (var line in lines)
            {
                // Only truly empty lines are skipped. A whitespace-only line reaches the split
                // below and is reported as bad data.
                if (string.IsNullOrEmpty(line))
                {
                    // empty line
                    continue;
                }

                // The limit of 2 splits at the first comma only, so commas in the text survive:
                // "GREETING, Hello, world" gives id "GREETING" and text "Hello, world".
                var tokens = line.Split(new char[] { ',' }, 2);
                if (tokens.GetLength(0) != 2)
                {
                    MelravikDebug.Trace("LocalizationMgr::AddTable(" + name + ") - Encountered bad data \"" + line + "\"");
                    continue;
                }

                var id = tokens[0].Trim();
                // Trim also strips a trailing carriage return from CRLF data. The two-character
                // sequence backslash-n in the text becomes a real newline.
                var str = tokens[1].Trim().Replace("\\n", "\n");

                // the localization table sometimes has the same id repeated - the first one is kept
                if (newTable.Entries.ContainsKey(id))
                {
                    MelravikDebug.Trace("LocalizationMgr::AddTable(" + name + ") - Encountered duplicate ID \"" + id + "\"");
                    continue;
                }

                newTable.Entries[id] = str;
            }

            // Inserting at the front makes the newest table the first one searched, so its entries
            // override the same ids in older tables.
            _locTables.Insert(0, newTable);
        }

        //------------------------------------------------------------------------
        public LocalizationTable FindTable(string name)
        {
            // Linear, case-sensitive name match; returns null when no table has the name.
            foreach (var table in _locTables)
            {
                if (table.Name == name)
                    return table;
            }
            return null;
        }

        //------------------------------------------------------------------------
        public void RemoveTable(string name)
        {
            var table = FindTable(name);
            if (table != null)
            {
                _locTables.Remove(table);

                MelravikDebug.Trace("LocalizationMgr::RemoveTable(" + name + ")");
            }
        }

        //------------------------------------------------------------------------
        public string LocalizeString(string identifier)
        {
            string translatedString = "";
            // The first table that holds the id decides the result. Example: an id HELLO present
            // in no table returns "!HELLO!".
            foreach (var locTable in _locTables)
            {
                if (locTable.Entries.TryGetValue(identifier, out translatedString))
                    return translatedString;
            }

            // failed to localize string
            return "!" + identifier + "!";
        }
    }
}
