using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily loads a JSON list from Resources "badwords". An empty replacement value is masked and
/// stored back into the dictionary.
/// </summary>
public static class ProfanityFilter
{
    public class Profanity
    {
        public Dictionary<string, string> Words = new Dictionary<string, string>();      // full word match only
        public Dictionary<string, string> Phrases = new Dictionary<string, string>();    // substring/partial match
    }
    static Profanity m_Profanity;
    static bool m_Init;

    private static void Init()
    {
        TextAsset BadWordsAsset = Resources.Load("badwords") as TextAsset;
        // m_Init stays false on a missing asset, so every call retries the load. A failed
        // deserialize sets m_Init with a null list, which turns filtering off for the session.
        if (null == BadWordsAsset || null == BadWordsAsset.text)
        {
            Debug.LogWarning("Could not load profanity list");
        }
        else
        {
            try
            {
                m_Profanity = JsonWrapper.Deserialize<Profanity>(BadWordsAsset.text);
            }
            catch
            {
                Debug.LogWarning("Profanity list could not be deserialized.");
            }
            m_Init = true;
        }
    }
    
    public static string ReplaceForProfanity(string input)
    {
        if (!m_Init)
        {
            Init();
        }

        if (null == m_Profanity)
        {
            return input;
        }

        // Matching uses the lowercased copy, so keys only match when lowercase. Its indices are
        // applied to input.
        string rinput = input.ToLower();

        // Iterates a copy because the loop writes masks back into Phrases.
        foreach (var pair in new List<KeyValuePair<string, string>>(m_Profanity.Phrases))
        {
            int found;
            while ((found = rinput.IndexOf(pair.Key)) >= 0)
            {
                // no search/replace because we want turn ALL instances of the phrase into the masked result (in case there are older masked instances hanging around)
                var value = pair.Value; 
                // MaskWord keeps spaces: the phrase "ab cd" becomes "** **".
                if (string.IsNullOrEmpty(value))
                {
                    // get masked word
                    var masked = MaskWord(pair.Key);
                    // and cache it to the liberated phrase dictionary
                    m_Profanity.Phrases[pair.Key] = masked;
                    value = masked;
                }
                
                // search/replace both strings at the same time
                input = input.Remove(found, pair.Key.Length);
                input = input.Insert(found, value);

                // rinput gets the same edit so positions stay aligned for later phrases and the
                // word pass.
                rinput = rinput.Remove(found, pair.Key.Length);
                rinput = rinput.Insert(found, value);
            }
        }

        int index = 0;

        // A word is a run of letters or digits: "hi, there" yields "hi" and "there".
        while (index < rinput.Length)
        {
            // skip all separators
            if (LetterIsSeparator(rinput[index]))
            {
                ++index;
                continue;
            }

            // index is the first letter in a word
            int start = index++;

            // move along... finding the end of the word
            while (index < rinput.Length && !LetterIsSeparator(rinput[index]))
            {
                ++index;
            }

            // and just like that, we have a word
            // word is start to end (not including "end")
            int end = index;
            int substringStart = start;
            int substringLength = end - start;
            var substring = rinput.Substring(substringStart, substringLength);

            string value;
            if (m_Profanity.Words.TryGetValue(substring, out value))
            {
                if (string.IsNullOrEmpty(value))
                {
                    // get masked word
                    var masked = MaskWord(substring);
                    // and cache it to the liberated word dictionary
                    m_Profanity.Words[substring] = masked;
                    value = masked;
                }

                // search/replace both strings at the same time
                input = input.Remove(substringStart, substringLength);
                input = input.Insert(substringStart, value);

                // rinput gets the same edit so later word positions stay aligned.
                rinput = rinput.Remove(substringStart, substringLength);
                rinput = rinput.Insert(substringStart, value);
                index = substringStart + value.Length;
            }

            // Steps past the separator that ended the word, or past the end.
            ++index;
        }

        return input;
    }

    // if wholeWordsOnly==false WILL return true for "zoppruder" because it contains "ruder" which is in the profanity list
    public static bool ContainsProfanity(string input, bool wholeWordsOnly = true)
    {
        if (!m_Init)
        {
            Init();
        }

        if (null == m_Profanity)
        {
            return false;
        }

        string rinput = input.ToLower();

        // Phrases always match as substrings, whatever wholeWordsOnly says.
        foreach (var pair in m_Profanity.Phrases)
        {
            if (rinput.Contains(pair.Key))
            {
                return true;
            }
        }
        
        if (wholeWordsOnly)
        {
            for (int i = 0; i < rinput.Length; ++i)
            {
                char letter = rinput[i];
                // skip all separators
                if (LetterIsSeparator(letter)) continue;

                // index is the first letter in a word
                int start = i++;

                // move along... finding the end of the word
                while (i < rinput.Length && !LetterIsSeparator(rinput[i]))
                {
                    ++i;
                }

                // and just like that, we have a word
                // word is start to end (not including "end")
                int end = i;
                
                int substringStart = start;
                int substringLength = end - start;
                var substring = rinput.Substring(substringStart, substringLength);
                
                // Only whole words count here, so "ruder" inside "zoppruder" does not match.
                if (m_Profanity.Words.ContainsKey(substring))
                {
                    return true;
                }
            }
        }
        else
        {
            foreach (var pair in m_Profanity.Words)
            {
                if (rinput.Contains(pair.Key))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool LetterIsSeparator(char letter)
    {
        // Any character other than a letter or digit splits words, so "don't" is read as "don" and
        // "t".
        return !char.IsLetterOrDigit(letter);
    }

    // just return the length of the word as characters
    private static string MaskWord(string word)
    {
        // Null masks to an empty string.
        if (null == word) return string.Empty;
        
        var chars = word.ToCharArray();
        for (int i = 0; i < chars.Length; ++i)
        {
            // Spaces survive so masked phrases keep their word gaps.
            if(' ' == chars[i]) continue;
            chars[i] = '*';
        }
        return new string(chars);
    }
}
