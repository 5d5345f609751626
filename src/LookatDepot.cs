using UnityEngine;

public class LookatDepot : MonoBehaviour
{
    public float m_Damp = 6.0f;

    void Update()
    {
        bool _isPlayerTeam = true;
        Vector3 _depotPos = new Vector3();
        GameObject _requestingUnit = gameObject;
        // Listeners fill the ref values. A zero vector means no depot was found.
        Messenger<Vector3, GameObject, bool>.BroadcastToAllListeners("GetDepotWarpPosition", ref _depotPos, ref _requestingUnit, ref _isPlayerTeam);

        // Matching z keeps the look direction flat, so the marker turns only within its plane.
        _depotPos.z = transform.position.z;

        // Check the sqrMagnitude of _depotPos, if it's 0 then there are no depots for us to update to
        if (_depotPos.sqrMagnitude != 0)
        {
            // Apply the new rotation
            Quaternion _newRot = Quaternion.LookRotation(_depotPos - transform.position);
            // It turns by deltaTime times damp of the remaining angle each frame. At 60 fps with
            // damp 6, that is 0.1.
            transform.rotation = Quaternion.Slerp(transform.rotation, _newRot, Time.deltaTime * m_Damp);
        }
    }

}
