/*
 * Persistent singleton that maps challenge labels to challenge prefabs and activates one for a
 * stage. ActivateChallenges fetches the stage option, and ParseChallenges reads a "label@data"
 * string from that option's extras. The label part looks up the prefab, which is then instantiated
 * and activated with the data part. The instance is kept as the static ActiveChallenge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeManager : MonoBehaviour
{
    [Serializable]
    public class ChallengeEntry
    {
        public string label;
        public ChallengeBase challenge;
    }

    /// <summary>
    /// Filled in Awake from m_ChallengeList; a repeated label makes Dictionary.Add throw.
    /// </summary>
    protected Dictionary<string, ChallengeBase> m_ChallengeMap = new Dictionary<string, ChallengeBase>();

    protected static ChallengeBase     sm_ActiveChallenge;
    protected static ChallengeManager  sm_This;

    public static ChallengeBase ActiveChallenge
    {
        get { return sm_ActiveChallenge; }
    }

    public static ChallengeManager Instance
    {
        get { return sm_This; }
    }

    public string           m_DefaultChallengeLabel = "finish";
    public ChallengeEntry [] m_ChallengeList;

    void Awake()
    {
        // A later manager destroys its own object, so the first instance and its map stay in use
        // across scene loads.
        if ( null != sm_This )
        {
            GameObject.DestroyImmediate( gameObject );
            return;
        }

        sm_This = this;
        DontDestroyOnLoad( this );

        for ( int loop = 0; loop < m_ChallengeList.Length; ++loop )
        {
            m_ChallengeMap.Add( m_ChallengeList[ loop ].label, m_ChallengeList[ loop ].challenge );
        }
    }

    public ChallengeBase GetChallengeByType(string type)
    {
        ChallengeBase challenge = null;
        if( m_ChallengeMap.TryGetValue(type, out challenge) )
        {
            return challenge;
        }
        return null;
    }

    public bool ParseChallenges( QuavaVoAPIModels.Option option, int challengeIndex, int difficulty, out ChallengeBase challengeResult, out string challengeData )
    {
        // difficulty 0 gives 'A' and 2 gives 'C'; with challengeIndex 0 and difficulty 2 the key
        // is "cC1".
        char difficultyChar = (char)( 'A' + difficulty );
        string label = null;

        string challengeExtraKey = "c" + difficultyChar + (challengeIndex + 1).ToString();

        if ( option.HasExtra( challengeExtraKey ) )
        {
            label = option.GetExtra( challengeExtraKey );
        }

        //If we failed to find a challenge for this difficulty, try for ALL difficulties.
        if( label == null )
        {
            // Falls back to the "A" key for the same index; at difficulty 0 this repeats the first
            // lookup.
            challengeExtraKey = "cA" + (challengeIndex + 1).ToString();

            if ( option.HasExtra( challengeExtraKey ) )
            {
                label = option.GetExtra( challengeExtraKey );
            }
        }

        //fall back to the default challenge label if we can't find one at all (for some reason)
        if ( label == null )
        {
            label = m_DefaultChallengeLabel;
        }

        challengeResult = null;
        challengeData = null;

        // A label "name@90" gives lookup key "name" and data "90"; without '@' the data stays
        // null, and text after a second '@' is ignored.
        string[] labelChunks = label.Split( '@' );

        if ( labelChunks.Length > 0 )
        {
            challengeResult = GetChallengeByType( labelChunks[ 0 ] );
        }

        if ( labelChunks.Length > 1 )
        {
            challengeData = labelChunks[ 1 ];
        }

        // False when the label has no mapped prefab, including when the default label is not in
        // the map.
        return ( null != challengeResult );
    }

    public bool ActivateChallenges( int actNum, int stageNum, int challengeIndex, int difficulty )
    {
        QuavaVoAPIModels.Option option = EndGamesAPIUtilities.GetStageOption( actNum, stageNum );

        ChallengeBase challenge;
        string challengeData;

        if ( null != option && ParseChallenges( option, challengeIndex, difficulty, out challenge, out challengeData ))
        {
            if ( null != challenge )
            {
                // A copy is instantiated, not the prefab itself, and it replaces the
                // ActiveChallenge reference.
                sm_ActiveChallenge = GameObject.Instantiate( challenge, Constants.Infinity, Quaternion.identity ) as ChallengeBase;
                sm_ActiveChallenge.Activate( challengeData );
            }
        }

        // Returns true whether or not a challenge was found and activated.
        return true;
    }
}
