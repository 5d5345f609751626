using System.Collections;

/// <summary>
/// Orders PlayerNodes best first for score tables and end-of-match awards (an award for the last
/// place takes the end of the list). Anything that is not a PlayerNode goes last.
/// </summary>
public abstract class SortComparerPlayerNode : IComparer
{
	public int Compare(object x, object y)
	{
		PlayerNode a = x as PlayerNode;
		PlayerNode b = y as PlayerNode;
		if (null == a || null == a.Metrics)
		{
			return (null == b || null == b.Metrics) ? 0 : 1;
		}
		if (null == b || null == b.Metrics)
		{
			return -1;
		}
		return Compare(a, b);
	}

	protected abstract int Compare(PlayerNode a, PlayerNode b);
}

/// <summary>
/// By score, highest first; players who left the match after leaverTime (as the AFK rule counts
/// them) go after everyone who stayed.
/// </summary>
public class SortComparerPlayerNodeByScore : SortComparerPlayerNode
{
	private float m_LeaverTime;

	public SortComparerPlayerNodeByScore(float leaverTime)
	{
		m_LeaverTime = leaverTime;
	}

	private bool IsLeaver(PlayerNode node)
	{
		return node.IsDisconnected() && node.Metrics.DisconnectTime > m_LeaverTime;
	}

	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		int leavers = IsLeaver(a).CompareTo(IsLeaver(b));
		return (leavers != 0) ? leavers : b.Metrics.Score.CompareTo(a.Metrics.Score);
	}
}

/// <summary> By kills of other players, most first. </summary>
public class SortComparerPlayerNodeByKillsPlayer : SortComparerPlayerNode
{
	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		return b.Metrics.Totals.GetKills(Stats.OpponentType.Player).CompareTo(a.Metrics.Totals.GetKills(Stats.OpponentType.Player));
	}
}

/// <summary> By kills of AI units, most first. </summary>
public class SortComparerPlayerNodeByKillsAI : SortComparerPlayerNode
{
	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		return b.Metrics.Totals.GetKills(Stats.OpponentType.AI).CompareTo(a.Metrics.Totals.GetKills(Stats.OpponentType.AI));
	}
}

/// <summary> By kill/death ratio, highest first. </summary>
public class SortComparerPlayerNodeByKDRatio : SortComparerPlayerNode
{
	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		return b.Metrics.Totals.KdRatio.CompareTo(a.Metrics.Totals.KdRatio);
	}
}

/// <summary> By ATOMs collected, most first. </summary>
public class SortComparerPlayerNodeByATOMS : SortComparerPlayerNode
{
	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		return b.Metrics.Totals.AtomCollected.CompareTo(a.Metrics.Totals.AtomCollected);
	}
}

/// <summary> Team by team (team 0 first), each by score, highest first. </summary>
public class SortComparerPlayerNodeByTeamThenScore : SortComparerPlayerNode
{
	protected override int Compare(PlayerNode a, PlayerNode b)
	{
		int teams = a.Metrics.Team.CompareTo(b.Metrics.Team);
		return (teams != 0) ? teams : b.Metrics.Score.CompareTo(a.Metrics.Score);
	}
}
