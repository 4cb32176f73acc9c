/*
 * Drives the player ship's sounds from the flight controller and the shooter. Each frame, the
 * engine, thruster and stabilizer sources move smoothly toward a pitch and volume based on the
 * controller's strengths. The shooting loop fades in and out with the fire state. Its pitch
 * follows the heat reported by shooter events, and a one-shot plays when overheating starts or
 * ends. Event listeners are added in Start and removed in OnDestroy.
 */
using UnityEngine;
using Spaceshooter;

public class PlayerAudio : MonoBehaviour
{
   [Header("Engine")]
   public SpacePlaneController flight;
   [Space(5)]
   public AudioSource engineSource;
   public AudioSource thrusterSource;
   public AudioSource stabalizerSource;

   [Space(20)]
   [Header("Shooting")]
   public ShooterBehaviour shooter;
   [Space(5)]
   public AudioSource shootingSource;
   public AudioSource overheatSource;
   public AudioSource readySource;

   [Space(5)]
   public float changeSpeed = 10;

   [Range(0f, 1f)] public float pitchVariation = 0.1f;

   [Space(5)]
   [Range(0f, 1f)] public float engineVolume = 0.75f;
   [Range(0f, 1f)] public float thrusterVolume = 0.75f;
   [Range(0f, 1f)] public float rotationVolume = 0.75f;

   [Space(5)]
   [Range(0f, 1f)] public float shootingVolume = 0.6f;
   [Range(0f, 1f)] public float shootingPitchVariation = 0.3f;


   /// <summary>
   /// Set by the shooter's fire event and read each frame in Update.
   /// </summary>
   bool isShooting;

   void Start ()
   {
      shooter.OnFireChange.AddListener(SetShooting);
      shooter.OnHeatChange.AddListener(SetHeat);
      shooter.OnOverheat.AddListener(Overeat);
   }

   void OnDestroy()
   {
      shooter?.OnFireChange?.RemoveListener(SetShooting);
      shooter?.OnHeatChange?.RemoveListener(SetHeat);
      shooter?.OnOverheat?.RemoveListener(Overeat);
   }

   void Update ()
   {
      // The 0.1 floor keeps the idle engine audible: at strength 0 the target volume is 0.1 × 0.75
      // = 0.075.
      float engineRev = Mathf.Clamp01(0.1f + flight.EngineStrength);
      float thrustRev = Mathf.Clamp01(flight.ThrustStrength.magnitude);
      float rotRev = Mathf.Clamp01(flight.RotStrength.magnitude);

      setSourceRev(engineSource, engineRev * engineVolume);
      setSourceRev(thrusterSource, thrustRev * thrusterVolume);
      setSourceRev(stabalizerSource, rotRev * rotationVolume);

      // This fades at a fixed rate of 30 per second instead of using changeSpeed.
      shootingSource.volume = Mathf.Lerp(shootingSource.volume, isShooting? shootingVolume : 0, Time.deltaTime * 30f);
   }

   void setSourceRev(AudioSource source, float rev)
   {
      rev = Mathf.Clamp01(rev);
      // rev from 0 to 1 maps to pitch 1 - pitchVariation to 1 + pitchVariation. rev already
      // includes the volume setting, so engineRev 1 × 0.75 gives pitch 1.05 with a variation of
      // 0.1. Once changeSpeed × deltaTime reaches 1, Lerp snaps straight to the target.
      source.pitch = Mathf.Lerp(source.pitch, 1 + (rev * 2 - 1) * pitchVariation, changeSpeed * Time.deltaTime);
      source.volume = Mathf.Lerp(source.volume, rev, changeSpeed * Time.deltaTime);
   }

   void SetShooting(bool shooting)
   {
      isShooting = shooting;
   }

   void SetHeat(float heat)
   {
      heat = Mathf.Clamp01(heat);
      // This is set directly with no smoothing. With variation 0.3, heat 0 gives pitch 0.7 and
      // heat 1 gives 1.3.
      shootingSource.pitch = 1 + (heat * 2 - 1) * shootingPitchVariation;
   }

   void Overeat(bool over)
   {
      // true plays the overheat sound. false plays the ready sound.
      if (over)
         overheatSource.Play();

      else readySource.Play();
   }

}
