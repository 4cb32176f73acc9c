/*
 * Marks a trigger volume that resets an entering craft and raises enter and exit events. Entering
 * craft are moved to a spawn point derived from this transform, given zero angular velocity, and
 * have their heat cleared.
 */
using UnityEngine;
using UnityEngine.Events;

public class HangaTrigger : MonoBehaviour
{
    /// <summary>
    /// This offset is in the hangar's local axes, so the default (0,10,0) puts the spawn point 10
    /// units along transform.up.
    /// </summary>
    public Vector3 spawnOffset = new Vector3(0, 10, 0);
    public UnityEvent OnEnterHangar;
    public UnityEvent OnExitHangar;
    public bool IsHangerItself = true;

    Vector3 spawnPos;
    public static HangaTrigger RespawnHangar;

    public bool IsRespawnHanger;

    private void OnValidate()
    {
        SetSpawnPoint();
    }

    private void SetSpawnPoint()
    {
        spawnPos = transform.position + transform.right * spawnOffset.x + transform.up * spawnOffset.y + transform.forward * spawnOffset.z;
    }

    void Awake()
    {
        // If several hangars are flagged, the one that awakes last is stored.
        if (IsRespawnHanger)
            RespawnHangar = this;
        SetSpawnPoint();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only hangars with IsHangerItself reset the craft, but the enter event fires in every
        // case. The reset targets the object that owns the collider's Rigidbody.
        if (IsHangerItself)
            PrepareRespawn(other.attachedRigidbody.gameObject);
        OnEnterHangar?.Invoke();
    }

    private void OnTriggerExit(Collider other)
    {
        OnExitHangar?.Invoke();
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(spawnPos, 1);
    }

    public void PrepareRespawn(GameObject plane)
    {
        var bridge = plane.GetComponent<PlayerBridge>();
        if (bridge != null)
        {
            bridge.SetPos(Vector3.zero);
            bridge.ResetHealth();
        }
        plane?.GetComponent<Spaceshooter.SpacePlaneController>()?.SetPosVelRotAng(spawnPos, transform.forward, transform.rotation, Vector3.zero);
        plane?.GetComponent<Spaceshooter.ShooterBehaviour>()?.SetHeat(0f);
    }
}
