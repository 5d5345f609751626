using UnityEngine;

/// <summary>
/// A simple timer used to track the lifetimes of temporary objects. It is stopped by default, and cannot be restarted once it expires. Once it has expired, IsElapsed returns true.
/// </summary>
[System.Serializable]
public class Timer
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Timer"/> class.
    /// </summary>
    /// <param name='Length'>
    /// Length the timer will run in seconds.
    /// </param>
    /// <param name='BeginElapsed'>
    /// True if the timer should be elapsed from the beginning (bypasses the Reset/Elapse state).
    /// </param>
    public Timer(float Length, bool BeginElapsed = false)
    {
        //Make sure that the length is always positive, and set the initial timer state (either running or elapsed)
        m_Length = Mathf.Max(Length, 0f);
        // A negative Length has already been clamped to 0. A zero-length timer started elapsed
        // still reports not elapsed, because GetIsElapsed requires a positive length.
        if (BeginElapsed)
        {
            Elapse();
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Stops the tracking of elapsed time.
    /// </summary>
    public void Stop()
    {
        m_Running = false;
    }

    /// <summary>
    /// Continues the tracking of elapsed time (from where it left off).
    /// </summary>
    public void Start()
    {
        //Start the timer running
        m_Running = true;
    }

    /// <summary>
    /// Determines whether this instance has been stopped.
    /// </summary>
    /// <returns>'True' if the timer is stopped.</returns>
    public bool IsStopped()
    {
        return !m_Running;
    }

    /// <summary>
    /// Returns the length of the timer.
    /// </summary>
    public float GetLength()
    {
        return m_Length;
    }

    /// <summary>
    /// Sets the length of the timer.
    /// </summary>
    /// <param name='Length'>
    /// The length of the timer in seconds.
    /// </param>
    public void SetLength(float Length)
    {
        // Unlike the constructor, this does not clamp or touch the elapsed time. A length below
        // the current elapsed time makes GetRemaining negative.
        m_Length = Length;
    }

    /// <summary>
    /// Returns the remaining time in seconds.
    /// </summary>
    public float GetRemaining()
    {
        return m_Length - m_Elapsed;
    }

    /// <summary>
    /// Returns the remaining time as a percentage from 0 (elapsed) to 1 (new).
    /// </summary>
    public float GetRemainingAsPercent()
    {
        // A zero length returns 0 instead of dividing by zero. Length 4 with 1 s elapsed gives 3 /
        // 4 = 0.75.
        if (m_Length != 0)
        {
            return GetRemaining() / m_Length;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the elapsed time in seconds.
    /// </summary>
    public float GetElapsed()
    {
        return m_Elapsed;
    }

    /// <summary>
    /// Returns the elapsed time as a percentage from 0 (new) to 1 (elapsed).
    /// </summary>
    public float GetElapsedAsPercent()
    {
        if (m_Length != 0)
        {
            return GetElapsed() / m_Length;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Given the length of time remaining, adjusts the elapsed time so the remaining time matches.
    /// </summary>
    /// <param name='Remaining'>
    /// The amount of time remaining in seconds.
    /// </param>
    public void SetRemaining(float Remaining)
    {
        //Make sure the remaining time is within the timer length range (0 < Remaining < Length), and set the elapsed time
        m_Elapsed = Mathf.Min(Mathf.Max(m_Length - Remaining, 0f), m_Length);
    }

    /// <summary>
    /// Returns whether the timer has elapsed.
    /// </summary>
    public bool GetIsElapsed()
    {
        // A zero-length timer never counts as elapsed, so Update keeps adding delta to it without
        // a cap.
        return m_Length > 0f && m_Elapsed >= m_Length;
    }

    /// <summary>
    /// Returns whether the timer is running.
    /// </summary>
    /// <param name="getRunningVariable">If set to <c>true</c> gets a value indicating whether the timer is running by just getting the running variable, otherwise determine running by whether the timer has elapsed.</param>
    public bool GetIsRunning(bool getRunningVariable = false)
    {
        //If getRunningVariable is true, return the running flag, otherwise, check for !IsElapsed
        if (getRunningVariable)
        {
            return m_Running;
        }
        else
        {
            // This path ignores m_Running: a stopped timer that has not elapsed still reports
            // running.
            return !GetIsElapsed();
        }
    }

    /// <summary>
    /// Starts the timer at zero elapsed time.
    /// </summary>
    public void Reset()
    {
        //Set the timer's elapsed time to 0, and start it running
        m_Elapsed = 0f;
        Start();
    }

    /// <summary>
    /// Sets the timer to an elapsed state.
    /// </summary>
    public void Elapse()
    {
        // m_Running is left as it is. Reset is the only method here that both zeroes and starts
        // the timer.
        m_Elapsed = m_Length;
    }

    /// <summary>
    /// Updates the tracking of elapsed time.
    /// </summary>
    /// <param name='Delta'>
    /// The amount of elapsed time since the last time this function was called.
    /// This is usually Time.deltaTime.
    /// </param>
    public void Update(float Delta)
    {
        // Stopped or already-elapsed timers ignore Delta.
        if (m_Running && !GetIsElapsed())
        {
            m_Elapsed += Delta;
            // Clamps overshoot for positive lengths: length 1, elapsed 0.9 and Delta 0.3 leave
            // elapsed at 1.0, not 1.2.
            if (m_Length > 0 && m_Elapsed > m_Length)
            {
                m_Elapsed = m_Length;
            }
        }
    }

    #region Private Member Variables

    /// <summary>
    /// The length of the timer in seconds.
    /// </summary>
    private float m_Length;

    /// <summary>
    /// The amount of elapsed time in seconds.
    /// </summary>
    private float m_Elapsed;

    /// <summary>
    /// If false, the Update function will ignore any passed in Delta time parameter.
    /// </summary>
    private bool m_Running = true; //Timer is active by default

    #endregion
}
