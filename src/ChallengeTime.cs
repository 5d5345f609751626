/*
 * Challenge whose data is a time limit in whole seconds. Activation starts a coroutine that polls
 * elapsed game time every frame and broadcasts ChallengeTimeFailed once that time exceeds the
 * limit.
 */
using UnityEngine;
using System.Collections;

public class ChallengeTime : ChallengeBase
{
    protected int m_TimeLimit;

    public override void Activate( string initData )
    {
        if ( string.IsNullOrEmpty( initData ) )
        {
            Debug.LogWarning("Missing Init Data For Time Challenge!  No Idea How Long To Wait!");
        }

        m_TimeLimit = ParseTime( initData );
        StartCoroutine( "MonitorTimeLimit" );
    }

    public override string GetTitle( string initData )
    {
        int timeLimit = ParseTime(initData);

        System.TimeSpan glhfTime = new System.TimeSpan(0, 0, timeLimit);
        // A limit of 90 becomes 1 minute 30 seconds and is shown as "1:30"; seconds are padded to
        // two digits.
        string glhfTimeString = glhfTime.Minutes.ToString() + ":" + glhfTime.Seconds.ToString("D2");

        return LocalizationManager.Translate(m_TitleLocalizeTag, null, glhfTimeString);
    }

    protected static int ParseTime( string initData )
    {
        int result = 0;
        // Null or empty data gives 0; other non-numeric data makes int.Parse throw.
        if ( !string.IsNullOrEmpty( initData ) )
        {
            result = int.Parse( initData );
        }
        return result;
    }

    protected IEnumerator MonitorTimeLimit()
    {
        float gameTime = 0.0f;

        while ( true )
        {
            // If nothing answers, gameTime keeps its previous value.
            Messenger<float>.BroadcastToAllListeners("GetGameTimeElapsed", ref gameTime);

            // The comparison is strict: with a limit of 60 the challenge fails only after elapsed
            // time passes 60.
            if ( gameTime > m_TimeLimit )
            {
                break;
            }

            yield return null;
        }

        Messenger.BroadcastToAllListeners("ChallengeTimeFailed");
    }
}
