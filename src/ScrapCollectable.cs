using UnityEngine;

public class ScrapCollectable : Collectable {


////////////////////////////////
//  EXPOSED FIELDS:
////////////////////////////////

    public int m_Worth;


////////////////////////////////
//  PROTECTED METHODS:
////////////////////////////////


    protected override bool Collect(GameObject Collector)
    {
        // Worth is granted only if the base collection succeeded. It reaches the collector as an
        // AlterATOMs change.
        if (base.Collect(Collector))
        {
            int atoms = m_Worth;
            Messenger<int>.Broadcast(Collector, MsgKeys.AlterATOMs, ref atoms, true);
            return true;
        }

        return false;
    }
    /// <summary>
    /// The collector counts as full at 1.0 or above. If no listener answers, full stays 0 and the
    /// collector is never full.
    /// </summary>
    protected override bool TestifFull(GameObject Collector)
    {
        float full = 0.0f;
        Messenger<float>.Broadcast(Collector, "GetScrapPercent", ref full, (true));
        return (full >= 1.0f); //if the sender says you're full... Unless the sender claims not to be able to calculate it in which case it's as if they're returning false!... but I'm rambling here!
    }
}
