/*
 * Holds one scanned file's metadata for display and search. Setting FileName, and calling
 * UpdateDisplayRelativePath once BasePath, FullPath and IsPlaceholder are set, caches search forms
 * of the name, parent folder and relative path. Each search form keeps only letters and digits in
 * upper case, paired with word-start positions. FileNameSearch.GetScore ranks a normalized search
 * term against those cached forms. Changing ParentDepth rebuilds the display path and raises
 * PropertyChanged for WPF bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace FileCopyExec_V2_Plugin.Services
{
    /// <summary>
    /// Represents a file item in the FileCopyExec plugin UI
    /// </summary>
    public class FileItem : INotifyPropertyChanged
    {
        private string _displayRelativePath = string.Empty;
        private string _fileName = string.Empty;
        /// <summary>
        /// Each cached search string is in Normalize form, and the matching WordStarts array
        /// indexes into that normalized string, not into the raw text. Only the FileName setter and
        /// UpdateDisplayRelativePath refresh them.
        /// </summary>
        private string _searchableFileName = string.Empty;
        private int[] _searchableFileNameWordStarts = Array.Empty<int>();
        private string _searchableParentPath = string.Empty;
        private int[] _searchableParentPathWordStarts = Array.Empty<int>();
        private string _searchableRelativeFilePath = string.Empty;
        private int[] _searchableRelativeFilePathWordStarts = Array.Empty<int>();
        /// <summary>
        /// Because the ParentDepth setter reacts only to a change, an item created with depth 1
        /// never rebuilds its display path on its own. A caller must call UpdateDisplayRelativePath
        /// explicitly.
        /// </summary>
        private int _parentDepth = 1;
        /// <summary>
        /// Holds a score assigned by search code so results can be ordered; the item never computes
        /// it itself.
        /// </summary>
        private int _searchScore;

        /// <summary>
        /// Gets or sets the base path for this scan (custom or Paths.AppDir)
        /// </summary>
        public string BasePath { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the full file path
        /// </summary>
        public string FullPath { get; set; } = string.Empty;

        /// <summary>
        /// Gets the relative file path from BasePath
        /// </summary>
        public string RelativeFilePath
        {
            get
            {
                // Placeholders and items without both paths have no relative path, which avoids
                // GetRelativePath throwing on empty input.
                if (IsPlaceholder || string.IsNullOrEmpty(BasePath) || string.IsNullOrEmpty(FullPath))
                    return string.Empty;

                // For example, base C:\Tools and full path C:\Tools\Sub\a.txt give Sub\a.txt.
                return Path.GetRelativePath(BasePath, FullPath);
            }
        }

        /// <summary>
        /// Gets or sets the filename
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                // The word starts come from the raw value because Normalize drops the case changes
                // and separators that mark where words begin. This setter raises no
                // PropertyChanged.
                _searchableFileName = FileNameSearch.Normalize(value);
                _searchableFileNameWordStarts = FileNameSearch.GetWordStartIndexes(value);
            }
        }

        internal string SearchableFileName => _searchableFileName;
        internal int[] SearchableFileNameWordStarts => _searchableFileNameWordStarts;
        internal string SearchableParentPath => _searchableParentPath;
        internal int[] SearchableParentPathWordStarts => _searchableParentPathWordStarts;
        internal string SearchableRelativeFilePath => _searchableRelativeFilePath;
        internal int[] SearchableRelativeFilePathWordStarts => _searchableRelativeFilePathWordStarts;
        internal int SearchScore
        {
            get => _searchScore;
            set => _searchScore = value;
        }

        /// <summary>
        /// Gets or sets the file last modified date
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the file size in bytes
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Indicates if this item is a placeholder (e.g., "No files found")
        /// </summary>
        public bool IsPlaceholder { get; set; }

        /// <summary>
        /// Gets or sets the user-configurable parent depth for display path
        /// </summary>
        public int ParentDepth
        {
            get => _parentDepth;
            set
            {
                // Assigning the same depth does nothing, so no rebuild or notification happens.
                if (_parentDepth != value)
                {
                    _parentDepth = value;
                    UpdateDisplayRelativePath();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display path showing configurable number of parent directories
        /// </summary>
        public string DisplayRelativePath
        {
            get => _displayRelativePath;
            set
            {
                if (_displayRelativePath != value)
                {
                    _displayRelativePath = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Updates DisplayRelativePath based on current ParentDepth setting
        /// </summary>
        public void UpdateDisplayRelativePath()
        {
            // A placeholder shows its own text and keeps whatever search paths it already had.
            if (IsPlaceholder)
            {
                DisplayRelativePath = FileName;
                return;
            }

            var directoryPath = Path.GetDirectoryName(FullPath);
            // GetDirectoryName gives null or empty for a root or bare name, so all path-based
            // search data is cleared.
            if (string.IsNullOrEmpty(directoryPath))
            {
                _searchableParentPath = string.Empty;
                _searchableParentPathWordStarts = Array.Empty<int>();
                _searchableRelativeFilePath = string.Empty;
                _searchableRelativeFilePathWordStarts = Array.Empty<int>();
                DisplayRelativePath = string.Empty;
                return;
            }

            var relativeDirectoryPath = Path.GetRelativePath(BasePath, directoryPath);
            // A file directly in BasePath has a relative folder of ".", so the whole base path is
            // searched as its parent instead.
            var searchableParentPath = relativeDirectoryPath == "." ? BasePath : relativeDirectoryPath;
            _searchableParentPath = FileNameSearch.Normalize(searchableParentPath);
            _searchableParentPathWordStarts = FileNameSearch.GetWordStartIndexes(searchableParentPath);

            var relativeFilePath = RelativeFilePath;
            _searchableRelativeFilePath = FileNameSearch.Normalize(relativeFilePath);
            _searchableRelativeFilePathWordStarts = FileNameSearch.GetWordStartIndexes(relativeFilePath);
            // Search fields are already set above, so returning here still leaves root-level files
            // searchable by path.
            if (relativeDirectoryPath == ".")
            {
                // File is at the base path root level.
                DisplayRelativePath = BasePath;
                return;
            }

            // Split the directory path into segments
            var segments = relativeDirectoryPath.Split(
                new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            // Calculate how many segments to show
            // _parentDepth of 0 means show all segments
            var segmentsToShow = _parentDepth == 0 ? segments.Length : Math.Min(_parentDepth, segments.Length);

            // Get the last N segments
            var displaySegments = segments.Skip(segments.Length - segmentsToShow).ToArray();

            // Build the display path from the segments
            DisplayRelativePath = string.Join(Path.DirectorySeparatorChar.ToString(), displaySegments);
        }

        /// <summary>
        /// Property changed event for UI binding
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so setters call this with no
            // argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal static class FileNameSearch
    {
        /// <summary>
        /// GetScore returns this when the term's characters can't all be found in order, which
        /// keeps it apart from real scores, including negative ones.
        /// </summary>
        public const int NoMatch = int.MinValue;
        public const int PathMatchPenalty = 600;

        /// <summary>
        /// For example, "My-File_2.txt" becomes "MYFILE2TXT". Upper-casing both sides lets the
        /// ordinal comparisons in GetScore ignore case.
        /// </summary>
        public static string Normalize(string value)
        {
            var builder = new StringBuilder(value.Length);
            foreach (var character in value)
            {
                if (char.IsLetterOrDigit(character))
                {
                    builder.Append(char.ToUpperInvariant(character));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Counts only letters and digits, exactly as Normalize keeps them, so indexes line up with
        /// the normalized string. For "myFile.TXT" it returns [0,2,6], and for "XMLParser" it
        /// returns [0,3]. The list is built in ascending order, which IsWordStart's binary search
        /// needs.
        /// </summary>
        public static int[] GetWordStartIndexes(string value)
        {
            var wordStarts = new List<int>();
            var normalizedIndex = 0;
            var hasPreviousCharacter = false;
            var previousCharacter = '\0';

            for (var index = 0; index < value.Length; index++)
            {
                var character = value[index];
                if (!char.IsLetterOrDigit(character))
                {
                    hasPreviousCharacter = false;
                    previousCharacter = character;
                    continue;
                }

                // This lookahead splits an acronym from the word after it: in "XMLParser", the P
                // starts a word because the a after it is lower case.
                var startsNewUppercaseWord = index + 1 < value.Length && char.IsLower(value[index + 1]);
                if (!hasPreviousCharacter
                    || char.IsLower(previousCharacter) && char.IsUpper(character)
                    || char.IsUpper(previousCharacter) && char.IsUpper(character) && startsNewUppercaseWord)
                {
                    wordStarts.Add(normalizedIndex);
                }

                normalizedIndex++;
                hasPreviousCharacter = true;
                previousCharacter = character;
            }

            return wordStarts.ToArray();
        }

        public static bool Matches(string searchableFileName, string normalizedSearchTerm)
        {
            // With no word starts given there is no bonus, so this only tests whether the term
            // matches at all. An empty term always matches.
            return GetScore(searchableFileName, normalizedSearchTerm, Array.Empty<int>()) != NoMatch;
        }

        public static int GetScore(string searchableText, string normalizedSearchTerm, int[] wordStartIndexes)
        {
            if (normalizedSearchTerm.Length == 0)
            {
                return 0;
            }

            // A contiguous match scores from 10000 up, far above a scattered one. Text "MYFILE"
            // and term "FILE" give 10000+80-20 = 10060, plus 250 when index 2 is a word start.
            var substringIndex = searchableText.IndexOf(normalizedSearchTerm, StringComparison.Ordinal);
            if (substringIndex >= 0)
            {
                var wordStartBonus = IsWordStart(wordStartIndexes, substringIndex) ? 250 : 0;
                return 10000 + (normalizedSearchTerm.Length * 20) - (substringIndex * 10) + wordStartBonus;
            }

            // The fallback matches the term as an in-order subsequence, taking the earliest
            // occurrence of each character without trying later ones.
            var searchIndex = 0;
            var previousMatchIndex = -1;
            var score = 0;
            for (var textIndex = 0; textIndex < searchableText.Length; textIndex++)
            {
                if (searchableText[textIndex] != normalizedSearchTerm[searchIndex])
                {
                    continue;
                }

                var isWordStart = IsWordStart(wordStartIndexes, textIndex);
                if (searchIndex == 0)
                {
                    // An early first match earns more: 100 at index 0, then 40 minus twice the
                    // index, never below zero.
                    score += textIndex == 0 ? 100 : Math.Max(0, 40 - (textIndex * 2));
                }
                else
                {
                    var gap = textIndex - previousMatchIndex - 1;
                    // Adjacent matches add 25, and each skipped character costs 6. With "MYFILE",
                    // term "MF" and word starts [0,2]: 100+100 for M, then -1+15 for F, plus 10 at
                    // the end, giving 224.
                    score += gap == 0 ? 25 : 5 - (gap * 6);
                }

                if (isWordStart)
                {
                    score += searchIndex == 0 ? 100 : 15;
                }

                previousMatchIndex = textIndex;
                searchIndex++;

                if (searchIndex == normalizedSearchTerm.Length)
                {
                    return score + (normalizedSearchTerm.Length * 5);
                }
            }

            return NoMatch;
        }

        private static bool IsWordStart(int[] wordStartIndexes, int index)
        {
            // Expects an ascending array; an empty one never matches.
            return Array.BinarySearch(wordStartIndexes, index) >= 0;
        }
    }
}
