/*
 * Answers Messenger requests for a free spawn or warp point inside this object's collider bounds.
 * OnEnable subscribes on this game object and OnDisable unsubscribes. Each handler fills the
 * caller's Position by reference, and only when the team check passes; otherwise Position is left
 * as it was. GetGoodLocation picks random points within the bounds until Physics.CheckSphere finds
 * nothing from m_LayerFilter within the radius.
 */
using UnityEngine;


public class ZoneGrid : MonoBehaviour
{
	
	private const int s_MaxLoopsForPositionChecks = 100;
	public LayerMask m_LayerFilter;
	
	/// <summary>
	/// A value of -1 means the zone serves any team. Only zones with -1 answer warp requests.
	/// </summary>
	public int m_Team = -1;

    public void OnEnable()
    {
        Messenger<Vector3, GameObject>.AddListener(gameObject, "GetValidWarpPosition", OnGetValidWarpPosition);
        Messenger<Vector3, int>.AddListener(gameObject, "GetValidSpawnPosition", OnGetValidSpawnPosition);
    }
    
    public void OnDisable()
    {
        Messenger<Vector3, GameObject>.RemoveListener(gameObject, "GetValidWarpPosition", OnGetValidWarpPosition);
        Messenger<Vector3, int>.RemoveListener(gameObject, "GetValidSpawnPosition", OnGetValidSpawnPosition);
    }

    public void Update()
    {
    }
    
    /// <summary>
    /// Only x and y are randomized, so z is always 0. If Max is below Min on an axis, that
    /// coordinate stays 0.
    /// </summary>
    private void GetGoodLocation(float Radius, ref Vector3 Min, ref Vector3 Max, out Vector3 Position)
    {
        bool InvalidPosition = true;
		int LoopCount = 0;
		Position = Vector3.zero;
		
        while (InvalidPosition)
        {
            if (Max.x >= Min.x)
            {
                Position.x = Random.Range(Min.x, Max.x);
            }
            if (Max.y >= Min.y)
            {
                Position.y = Random.Range(Min.y, Max.y);
            }
			
            InvalidPosition = Physics.CheckSphere(Position, Radius, m_LayerFilter);
			
			// The check runs after the sphere test, so at most 102 points are tried. The last one
			// is returned even if it still overlaps something.
			if(LoopCount > s_MaxLoopsForPositionChecks)
			{
				Debug.Log("ZoneGrid unable to find a valid warp position, LoopCount:" + LoopCount);
				return;
			}
			
			LoopCount++;
        }
    }
    
    private void OnGetValidSpawnPosition(ref Vector3 Position, ref int Team)
    {
        // A requested team of -1 accepts this zone whatever its team is.
        if (Team == -1 || Team == m_Team)
        {
            Vector3 Max = Vector3.zero;
            Vector3 Min = Vector3.zero;
            // Spawns always test a fixed radius of 20. Without a collider, both bounds stay at
            // zero, and the only candidate is the origin.
            float Radius = 20.0f;
            if (null != GetComponent<Collider>())
            {
                Min = GetComponent<Collider>().bounds.min;
                Max = GetComponent<Collider>().bounds.max;
            }

            GetGoodLocation(Radius, ref Min, ref Max, out Position);
        }
    }
    
    private void OnGetValidWarpPosition(ref Vector3 Position, ref GameObject WarpingObject)
    {
        if (m_Team == -1)
        {
            Vector3 Max = Vector3.zero;
            Vector3 Min = Vector3.zero;
            float Radius = 20.0f;
            if (null != GetComponent<Collider>())
            {
                Min = GetComponent<Collider>().bounds.min;
                Max = GetComponent<Collider>().bounds.max;
            }
			
     	    if (null != WarpingObject && null != WarpingObject.GetComponent<Collider>())
            {
                // The radius becomes the larger of the object's x and y half-sizes. The bounds
                // shrink by those half-sizes so the whole object fits inside; for example, bounds
                // of 0 to 10 with an extent of 2 give a range of 2 to 8.
                Radius = Mathf.Max(WarpingObject.GetComponent<Collider>().bounds.extents.x, WarpingObject.GetComponent<Collider>().bounds.extents.y);
                Min += WarpingObject.GetComponent<Collider>().bounds.extents;
                Max -= WarpingObject.GetComponent<Collider>().bounds.extents;
            }
			
            GetGoodLocation(Radius, ref Min, ref Max, out Position);
        }
    }
    
}
