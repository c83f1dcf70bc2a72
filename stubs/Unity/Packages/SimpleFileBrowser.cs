// Stand-in for the Simple File Browser store asset (SimpleFileBrowser, 1.x API), not its code: the dialog calls that
// src/ makes. There is no dialog on screen: a dialog stays open (IsVisible) until the host or a test answers it with
// FileBrowser.Answer(path) (null = cancelled); an answer given beforehand is used by the next dialog.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, string extension) { this.name = name; extensions = new[] { extension }; }
        }

        public static bool Success { get; private set; }
        public static string Result { get; private set; }
        public static readonly List<Filter> Filters = new List<Filter>();
        public static string DefaultFilter;
        public static string[] ExcludedExtensions = new string[0];
        public static readonly Dictionary<string, string> QuickLinks = new Dictionary<string, string>();
        static bool visible, answered;
        static string answer;

        public static void Answer(string path) { answer = path; answered = true; }

        public static bool IsVisible() => visible;

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            Filters.Clear();
            if (showAllFilesFilter) Filters.Add(new Filter("All Files", ".*"));
            Filters.AddRange(filters);
        }

        public static void SetDefaultFilter(string defaultFilter) { DefaultFilter = defaultFilter; }
        public static void SetExcludedExtensions(params string[] excludedExtensions) { ExcludedExtensions = excludedExtensions; }

        public static bool AddQuickLink(string name, string path, Sprite icon = null)
        {
            if (QuickLinks.ContainsKey(name)) return false;
            QuickLinks[name] = path;
            return true;
        }

        public static IEnumerator WaitForLoadDialog(bool folderMode = false, string initialPath = null, string title = "Load", string loadButtonText = "Select") => WaitForAnswer();

        public static IEnumerator WaitForSaveDialog(bool folderMode = false, string initialPath = null, string title = "Save", string saveButtonText = "Save") => WaitForAnswer();

        static IEnumerator WaitForAnswer()
        {
            visible = true;
            while (!answered) yield return null;
            answered = false;
            visible = false;
            Success = answer != null;
            Result = answer;
        }
    }

    public static class FileBrowserHelpers
    {
        public static byte[] ReadBytesFromFile(string path) => File.ReadAllBytes(path);
    }
}
