using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LordaraLib.ChatClient
{
    // The chat's word filter: a text matches when it holds a word of Resources/Censure (one word a line), in any case.
    public static class Censure
    {
        private static Regex _words;

        public static bool IsMatches(string text)
        {
            if (_words == null)
            {
                var words = Resources.Load<TextAsset>("Censure").text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                _words = new Regex(@"\b(" + string.Join("|", words.Select(Regex.Escape)) + @")\b", RegexOptions.IgnoreCase);
            }
            return _words.IsMatch(text);
        }
    }
}
