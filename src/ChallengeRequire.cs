/*
 * Challenge whose data is a comma-separated list of option IDs; it stores the parsed IDs on
 * activation and builds a title that joins those options' names with " + ".
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeRequire : ChallengeBase
{
    protected int [] m_OptionPrereqs;

    public override void Activate( string initData )
    {
        m_OptionPrereqs = GetOptionPrereqs( initData );
    }

    public override int [] GetOptionPrereqs( string initData )
    {
        List<int> optList = new List<int>();

        // "3,x,7" yields [3, 7]: unparseable entries are dropped, and null or empty data gives an
        // empty array.
        string [] idList = string.IsNullOrEmpty(initData) ? null : initData.Split( ',' );

        if ( null != idList )
        {
            for ( int loop = 0; loop < idList.Length; ++loop )
            {
                int optionID;
                if ( int.TryParse( idList[ loop ], out optionID ) )
                {
                    optList.Add(optionID);
                }
            }
        }

        return optList.ToArray();
    }

    public override string GetTitle( string initData )
    {
        int [] optArray = GetOptionPrereqs( initData ); 
        string reqLabel = string.Empty;
        for ( int loop = 0; loop < optArray.Length; ++loop )
        {
            QuavaVoAPIModels.Option option;
            // IDs that GetOption cannot resolve are left out of the title.
            if ( EndGamesAPIUtilities.GetOption( optArray[ loop ], out option ) )
            {
                if ( loop > 0 )
                {
                    reqLabel += " + ";
                }
                reqLabel += option.Name;
            }
        }
        return LocalizationManager.Translate(m_TitleLocalizeTag, null, reqLabel);
    }
}
