using UnityEngine;
using System.Collections.Generic;

public class Studio
{
    public string Name {get; private set;}

    public List<string> Games { get; private set; }

    public List<string> Tokens { get; private set; }

    public List<int> GameIDs { get; private set; }

    public Studio(string name, List<string> games, List<string> tokens, List<int> ids)
    {
        Name = name;
        Games = games;
        Tokens = tokens;
        GameIDs = ids;
    }


    public static string[] GetStudioNames(List<Studio> studios)
    {
        // at the start of proceedings, this is possible.  So just return the "-" character
        if (null == studios)
        {
            return new string[]  { "-" };
        }

        // One extra slot for the "-" placeholder at index 0, so an empty studio list gives just {
        // "-" }.
        string[] namesArray = new string[studios.Count + 1];
        namesArray[0] = "-";
        string spacingStr = string.Empty;
        for (int i = 0; i < studios.Count; ++i)
        {
            // proper spacing
            namesArray[i + 1] = studios[i].Name + spacingStr;
            // add a space character
            spacingStr += " ";
        }

       // Each name gets one more trailing space than the one before: studios A, B, C give "-",
       // "A", "B ", "C  ". Two studios with the same name still give distinct strings.
       return namesArray;
    }

    public static string[] GetGameNames(int index, List<Studio> studios)
    {
        // at the start of proceedings, this is possible.  So just return the "-" character
        if (null == studios || null == studios[index].Games)
        {
            // index must be a valid position in studios, because studios[index] is read before any
            // range check.
            return new string[] { "-" };
        }

        // Built the same way as the studio names: "-" first, then each game with a growing number
        // of trailing spaces.
        string[] namesArray = new string[studios[index].Games.Count + 1];
        namesArray[0] = "-";
        string spacingStr = string.Empty;
        for (int i = 0; i < studios[index].Games.Count; ++i)
        {
            // proper spacing
            namesArray[i + 1] = studios[index].Games[i] + spacingStr;
            // add a space character
            spacingStr += " ";
        }

        return namesArray;
    }
}
