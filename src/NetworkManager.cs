/*
 * Wraps uLink RPC sends so that a call on a view with no assigned ID is dropped, and every other
 * call is measured before it is sent. UpdateStatistics serializes the RPC name and arguments into
 * a BitStream to estimate their size, adds a fixed overhead, and adds the result to per-RPC and
 * total PacketStat counters held in static fields. Start copies the inspector settings into those
 * statics and starts two coroutines. ResetStatistics moves the current counts into the "last"
 * fields every ten seconds. AggregateStats turns the counters into per-second rates once a second
 * and keeps the list of active RPCs sorted by share of traffic. Because the counters are static,
 * all instances share them, and nothing is collected until some Start has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region class NetworkManager

public class NetworkManager : MonoBehaviour
{
    #region public methods

    /// <summary>
    /// A view whose viewID is still unassigned is skipped entirely, so the call is neither counted
    /// nor sent. Otherwise the call is counted before it is handed to uLink.
    /// </summary>
    public static void RPC(
        uLink.NetworkView nView,
        string rpcName,
        uLink.NetworkPlayer target,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        nView.RPC(rpcName, target, args);
    }

    /// <summary>
    /// Statistics are recorded once per call, not once per target. A send to three players adds one
    /// packet and one size to the counters, and an empty target list still adds one packet while
    /// sending nothing.
    /// </summary>
    public static void RPC(
        uLink.NetworkView nView,
        string rpcName,
        IEnumerable<uLink.NetworkPlayerWrapper> targets,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        foreach (uLink.NetworkPlayerWrapper target in targets)
        {
            nView.RPC(rpcName, target.np, args);
        }
    }

    /// <summary>
    /// The counters record one packet here whatever number of receivers the mode reaches.
    /// </summary>
    public static void RPC(
        uLink.NetworkView nView,
        string rpcName,
        uLink.RPCMode mode,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        nView.RPC(rpcName, mode, args);
    }

    /// <summary>
    /// This is counted in the same counters as the reliable overloads, so the statistics do not
    /// tell reliable and unreliable traffic apart.
    /// </summary>
    public static void UnreliableRPC(
        uLink.NetworkView nView,
        string rpcName,
        uLink.NetworkPlayer target,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        nView.UnreliableRPC(rpcName, target, args);
    }

    public static void UnreliableRPC(
        uLink.NetworkView nView,
        string rpcName,
        IEnumerable<uLink.NetworkPlayerWrapper> targets,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        foreach (uLink.NetworkPlayerWrapper target in targets)
        {
            nView.UnreliableRPC(rpcName, target.np, args);
        }
    }

    public static void UnreliableRPC(
        uLink.NetworkView nView,
        string rpcName,
        uLink.RPCMode mode,
        params object[] args)
    {
        if (uLink.NetworkViewID.unassigned == nView.viewID)
            return;

        UpdateStatistics(rpcName, args);

        nView.UnreliableRPC(rpcName, mode, args);
    }

    #endregion

    #region MonoBehviour functions

    /// <summary>
    /// This replaces the shared dictionary and the total counter. A second instance starting later
    /// would discard whatever the first had gathered. The coroutines are started by name, so these
    /// strings must match the method names exactly.
    /// </summary>
    private void Start()
    {
        s_CollectStatistics = m_CollectStatistics;
        s_PacketOverhead = m_PacketOverhead;
        s_DataPerRPC = new Dictionary<string, PacketStat>();
        s_TotalStats = new PacketStat();

        m_DisplayStats = new DisplayStats();
        m_IndividualRPCStats = new List<DisplayStats>();
        m_DisplayStatsComparer = new DisplayStatsComparer();
        m_StartTime = Time.time;
        m_ResetTime = Time.time;
        m_NeedDisplaySort = false;

        StartCoroutine("ResetStatistics");
        StartCoroutine("AggregateStats");
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// The first pass runs immediately and only moves zeros. After that, every c_StatCollectPeriod
    /// seconds, each Inst count is copied to Last and then cleared. Setting the flag asks
    /// AggregateStats to re-sort, because Last values only change here.
    /// </summary>
    private System.Collections.IEnumerator ResetStatistics()
    {
        while (true)
        {
            m_ResetTime = Time.time;
            foreach (PacketStat stat in s_DataPerRPC.Values)
            {
                stat.Reset();
            }

            s_TotalStats.Reset();

            m_NeedDisplaySort = true;
            yield return new WaitForSeconds(c_StatCollectPeriod);
        }
    }

    private System.Collections.IEnumerator AggregateStats()
    {
        while (true)
        {
            float timeElapsed = Time.time - m_StartTime;
            float timeElapsedSinceReset = Time.time - m_ResetTime;

            m_DisplayStats.UpdateStats(s_TotalStats, timeElapsed, timeElapsedSinceReset);

            // Each RPC name is matched to its display entry by a linear search of the list.
            foreach (KeyValuePair<string, PacketStat> pair in s_DataPerRPC)
            {
                DisplayStats match = null;
                foreach (var stat in m_IndividualRPCStats)
                {
                    if (stat.name == pair.Key)
                    {
                        match = stat;
                        break;
                    }
                }

                if (null == match)
                {
                    // A name with no bytes in either the current or the previous window does not
                    // get a display entry.
                    if (pair.Value.m_BytesSentInst == 0 && pair.Value.m_BytesSentLast == 0)
                        continue;

                    match = new DisplayStats();
                    match.name = pair.Key;
                    m_IndividualRPCStats.Add(match);
                }

                match.UpdateStats(pair.Value, timeElapsed, timeElapsedSinceReset);

                // An entry whose current and previous packet rates are both zero is dropped, so
                // idle RPCs disappear from the list one window after they stop. Removing from the
                // list here is safe because the loop iterates the dictionary.
                if (match.m_PacketsPerSecondInst == 0 && match.m_PacketsPerSecondLast == 0)
                {
                    m_IndividualRPCStats.Remove(match);
                }

                match = null;
            }

            if (m_NeedDisplaySort)
            {
                m_IndividualRPCStats.Sort(m_DisplayStatsComparer);
                m_NeedDisplaySort = false;
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    #endregion

    #region Editor Variables

    public bool m_CollectStatistics = true;
    public int m_PacketOverhead = 10;
    protected DisplayStats m_DisplayStats = new DisplayStats();
    protected List<DisplayStats> m_IndividualRPCStats = new List<DisplayStats>();
    protected DisplayStatsComparer m_DisplayStatsComparer = new DisplayStatsComparer();
    #endregion

    #region Constants

    /// <summary>
    /// The value is in seconds. It sets the reset interval and is also the divisor for the Last
    /// rates, so those rates assume each full window lasted exactly this long.
    /// </summary>
    private const float c_StatCollectPeriod = 10;

    #endregion

    #region Helper Classes

    /// <summary>
    /// Total counters are never cleared. Inst counts what has accumulated since the latest reset,
    /// and Last holds the Inst values of the window before it.
    /// </summary>
    protected class PacketStat
    {
        public int m_BytesSentTotal = 0;
        public int m_BytesSentInst = 0;
        public int m_BytesSentLast = 0;
        public int m_NumSentTotal = 0;
        public int m_NumSentInst = 0;
        public int m_NumSentLast = 0;

        public void RecordStat(string rpcName, int dataLength)
        {
            m_BytesSentTotal += dataLength;
            m_BytesSentInst += dataLength;
            m_NumSentTotal++;
            m_NumSentInst++;
        }

        public void Reset()
        {
            m_BytesSentLast = m_BytesSentInst;
            m_NumSentLast = m_NumSentInst;
            m_BytesSentInst = 0;
            m_NumSentInst = 0;
        }
    }

    [Serializable]
    protected class DisplayStats
    {
        public string name = string.Empty;
        public float m_BytesPerSecondInst = 0;
        public float m_BytesPerSecondLast = 0;
        public float m_PacketsPerSecondInst = 0;
        public float m_PacketsPerSecondLast = 0;
        public float m_BytesPerPacketInst = 0;
        public float m_BytesPerPacketLast = 0;
        public float m_TrafficPercentInst = 0;
        public float m_TrafficPercentLast = 0;

        /// <summary>
        /// Example: 5 seconds after a reset, with 2000 bytes in 40 packets, the Inst values are 400
        /// B/s, 8 packets/s and 50 bytes per packet. A Last value of 3000 bytes gives 300 B/s over
        /// the fixed 10-second window. Traffic percent is measured against s_TotalStats, so the
        /// total entry itself shows 100 whenever it is nonzero.
        /// </summary>
        public void UpdateStats(
            PacketStat stats,
            float timeElapsed,
            float timeElapsedSinceReset)
        {
            this.m_BytesPerSecondInst = (timeElapsedSinceReset > Mathf.Epsilon) ? stats.m_BytesSentInst / timeElapsedSinceReset : 0;
            this.m_BytesPerSecondLast = (float)stats.m_BytesSentLast / c_StatCollectPeriod;
            this.m_PacketsPerSecondInst = (timeElapsedSinceReset > Mathf.Epsilon) ? stats.m_NumSentInst / timeElapsedSinceReset : 0;
            this.m_PacketsPerSecondLast = (float)stats.m_NumSentLast / c_StatCollectPeriod;
            this.m_BytesPerPacketInst = (stats.m_NumSentInst > 0) ? (float)stats.m_BytesSentInst / stats.m_NumSentInst : 0;
            this.m_BytesPerPacketLast = (stats.m_NumSentLast > 0) ? (float)stats.m_BytesSentLast / stats.m_NumSentLast : 0;
            this.m_TrafficPercentInst = (NetworkManager.s_TotalStats.m_BytesSentInst > 0) ? (float)(stats.m_BytesSentInst * 100) / (float)NetworkManager.s_TotalStats.m_BytesSentInst : 0;
            this.m_TrafficPercentLast = (NetworkManager.s_TotalStats.m_BytesSentLast > 0) ? (float)(stats.m_BytesSentLast * 100) / (float)NetworkManager.s_TotalStats.m_BytesSentLast : 0;
        }
    }

    /// <summary>
    /// This sorts in descending order of last-window traffic share. Ties return 0, and List.Sort is
    /// not stable, so the order of equal entries can change between sorts.
    /// </summary>
    protected class DisplayStatsComparer : IComparer<DisplayStats>
    {
        public int Compare(DisplayStats a, DisplayStats b)
        {
            if (a.m_TrafficPercentLast > b.m_TrafficPercentLast)
                return -1;

            if (a.m_TrafficPercentLast < b.m_TrafficPercentLast)
                return 1;

            return 0;
        }
    }

    #endregion

    #region Statistics Collecting

    /// <summary>
    /// The size estimate is s_PacketOverhead plus the length of the stream's _data buffer after the
    /// name and every argument are written. With an overhead of 10 and a 24-byte buffer, 34 is
    /// recorded, and if _data is null only the overhead is counted. A per-RPC entry is created the
    /// first time its name is seen.
    /// </summary>
    protected static void UpdateStatistics(
        string rpcName,
        params object[] args)
    {
        if (s_CollectStatistics)
        {
            uLink.BitStream stream = new uLink.BitStream(null, 0, 0, true);
            stream.WriteString(rpcName);
            foreach (object obj in args)
            {
                stream.WriteObject(obj);
            }

            int len = s_PacketOverhead;
            if (stream._data != null)
                len += stream._data.Length;

            PacketStat stat;
            if (!s_DataPerRPC.TryGetValue(rpcName, out stat))
            {
                stat = new PacketStat();
                s_DataPerRPC.Add(rpcName, stat);
            }

            stat.RecordStat(rpcName, len);
            s_TotalStats.RecordStat(rpcName, len);
        }
    }

    #endregion

    #region Local Variables

    protected static Dictionary<string, PacketStat> s_DataPerRPC = new Dictionary<string, PacketStat>();
    protected static PacketStat s_TotalStats = new PacketStat();
    /// <summary>
    /// This stays false until Start copies m_CollectStatistics, so RPCs sent before then are not
    /// counted.
    /// </summary>
    protected static bool s_CollectStatistics = false;
    protected static int s_PacketOverhead = 0;
    /// <summary>
    /// These hold Time.time at Start and at the latest reset, and AggregateStats takes elapsed
    /// times from them.
    /// </summary>
    protected float m_StartTime;
    protected float m_ResetTime;
    protected bool m_NeedDisplaySort;
    #endregion
}

#endregion
