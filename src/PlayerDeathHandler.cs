/*
 * On the PlayerBridge death event, spawns the death effect with a DieAfterTime set to the respawn
 * delay and stops input. After that delay it hands the plane to the respawn hangar, switches
 * interaction to strategy, disables hangars and restores input. Start must run first so the
 * listener is registered.
 */
using System.Collections;
using Spaceshooter;
using UnityEngine;

[RequireComponent(typeof(PlayerBridge))]
public class PlayerDeathHandler : MonoBehaviour
  {
    public float RespawnDelay = 5f;
    public GameObject DeathVfx;
    SpacePlaneInput input;

    void Start()
      {
        GetComponent<PlayerBridge>().OnDeath.AddListener(OnPlayerDeath);
        input = GetComponent<SpacePlaneInput>();
      }

    void OnPlayerDeath()
      {
        Instantiate(DeathVfx, transform)
          .AddComponent<DieAfterTime>()
          .DieAfterDelay(RespawnDelay);
        // Input stays off for the whole delay, until the coroutine turns it back on.
        input.takingInputs = false;
        StartCoroutine(PrepareRespawnDelayed(RespawnDelay));
      }

    void PrepareRespawn() { PrepareRespawn(gameObject); }

    void PrepareRespawn(GameObject plane)
      {
        HangaTrigger.RespawnHangar.PrepareRespawn(plane);
      }

    IEnumerator PrepareRespawnDelayed(float delay)
      {
        yield return new WaitForSeconds(delay);
        PrepareRespawn();
        FindObjectOfType<InteractionMethodToggle>().SwitchToStrategy();
        FindObjectOfType<HangarManager>().DisableHangars();
        input.takingInputs = true;
        // Resets the plane's controls to zero so they do not keep the values held at death.
        GetComponent<SpacePlaneController>().controlls = PitchYawPlaneControlls.Zero();
        yield return null;
      }
  }
