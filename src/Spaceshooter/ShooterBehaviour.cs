/*
 * Runs a weapon with a fire rate, a heat gauge and forced reloading, and turns shots into pending
 * bullet requests on an ECS entity. Start creates an entity with ShooterSpawnerData. Each Update
 * fires while TryingToShoot is set and the weapon is ready, which raises heat, then cools or
 * reloads the weapon and raises events. SpawnBullet writes the latest shot parameters to the
 * entity and increments its pending-bullet count.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Entities;
using Unity.Mathematics;

namespace Spaceshooter
{
    public class ShooterBehaviour : MonoBehaviour
    {
        [Header("Base Variables")]
        public float BulletSpeed = 250;
        public float MaxBulletRange = 1000;
        public float FireRate = 600;
        [Space(15)]
        [Header("Weapon Heat")]
        public float MaxBurstTime = 7.5f;
        public float BurstRecoveryTime = 2.5f;
        public float BurstReloadTime = 4f;
        public float MinInaccuracy = 0.25f;
        public float MaxInaccuracy = 3.5f;
        /// <summary>
        /// Starts at float.MaxValue so the first shot is never delayed.
        /// </summary>
        float timeSinceShot = float.MaxValue;
        /// <summary>
        /// FireRate is in shots per minute, so 600 gives 0.1 s between shots.
        /// </summary>
        float _timeBetweenShots => 60f / FireRate;
        float _currentWeaponHeat = 0;
        public bool _isReloading { get; private set; }
        [HideInInspector] public bool TryingToShoot = false;
        public UnityEvent OnFireEvent = new UnityEvent();
        public UnityEvent<bool> OnOverheat = new UnityEvent<bool>();
        public UnityEvent<bool> OnFireChange = new UnityEvent<bool>();
        public UnityEvent<float> OnHeatChange = new UnityEvent<float>();

        EntityManager eManager;
        Entity shooterEntity;

        void Start()
        {
            eManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            shooterEntity = eManager.CreateEntity(typeof(ShooterSpawnerData));
        }

        void Update()
        {
            timeSinceShot += Time.deltaTime;

            bool canShoot = !_isReloading && timeSinceShot >= _timeBetweenShots;

            if (TryingToShoot && canShoot)
            {
                float inacuracy = Mathf.Lerp(
                    MinInaccuracy,
                    MaxInaccuracy,
                    _currentWeaponHeat);

                // Catches up when a frame spans several intervals: with 0.1 s between shots, a 0.3
                // s frame rounds to 3 bullets, while a 16 ms frame rounds to 0 and falls through
                // to the single-shot branch.
                int shotsSinceLastFrame = Mathf.RoundToInt(Time.deltaTime / _timeBetweenShots);
                if (shotsSinceLastFrame >= 1)
                {
                    for (int i = 0; i < shotsSinceLastFrame; i++)
                    {
                        SpawnBullet(transform.position, transform.forward,
                            inacuracy,
                            BulletSpeed, MaxBulletRange);
                    }
                }
                else if (timeSinceShot >= _timeBetweenShots)
                {
                    SpawnBullet(transform.position, transform.forward,
                            inacuracy,
                            BulletSpeed, MaxBulletRange);
                }

                // Each shot adds the time it stands for over MaxBurstTime, so continuous fire
                // reaches 1 after about MaxBurstTime seconds whatever the frame rate.
                _currentWeaponHeat += Mathf.Max(Time.deltaTime, _timeBetweenShots) / MaxBurstTime;
                // Fires once per frame, however many bullets spawned.
                OnFireEvent?.Invoke();
                timeSinceShot = 0;
            }

            #region Heat & Reload Logic
            // Cooling runs only outside a reload, so heat falls from 1 to 0 over
            // BurstRecoveryTime, which is 2.5 s by default.
            if (!TryingToShoot && !_isReloading)
                _currentWeaponHeat -= Time.deltaTime / BurstRecoveryTime;

            if (_currentWeaponHeat >= 1)
            {
                // Entering a reload pins heat at 1, so every reload drains the full gauge over
                // BurstReloadTime before firing can resume.
                if (!_isReloading)
                {
                    _isReloading = true;
                    _currentWeaponHeat = 1;
                    OnOverheat?.Invoke(true);
                }
            }

            if (_isReloading)
                _currentWeaponHeat -= Time.deltaTime / BurstReloadTime;
            if (_currentWeaponHeat <= 0 && _isReloading)
            {
                _isReloading = false;
                _currentWeaponHeat = 0;
                OnOverheat?.Invoke(false);
            }

            // Keeps heat within 0..1 after cooling drives it below zero.
            _currentWeaponHeat = Mathf.Clamp01(_currentWeaponHeat);

            #endregion
            // The weapon counts as firing until two shot intervals have passed, and OnFireChange
            // is raised only when that state changes.
            var isShooting = timeSinceShot < _timeBetweenShots * 2;
            if (isShooting != wasShooting)
                OnFireChange?.Invoke(isShooting);
            wasShooting = isShooting;

            // Heat visualization
            if (_currentWeaponHeat != lastWeaponHeat)
            {
                lastWeaponHeat = _currentWeaponHeat;
                OnHeatChange?.Invoke(_currentWeaponHeat);
            }
        }

        bool wasShooting;
        float lastWeaponHeat;

        public void SetHeat(float heat)
        {
            // The value is clamped to 0..1; setting 1 starts a reload on the next Update if none
            // is running.
            heat = Mathf.Clamp01(heat);
            _currentWeaponHeat = heat;
        }

        private void SpawnBullet(Vector3 position, Vector3 direction, float inacuracy, float speed, float maxDistance)
        {
            // Does nothing once the entity has been destroyed.
            if (eManager.Exists(shooterEntity))
            {
                uint bulletsPending = eManager.GetComponentData<ShooterSpawnerData>(shooterEntity).bulletsPending;
                // Spacing along the path between consecutive bullets: 0.1 s at 250 units per
                // second gives 25.
                float disBetweenShots = (60f / FireRate) * speed;

                // Only the count accumulates; the other fields are overwritten by the latest shot.
                ShooterSpawnerData spawnerData = new ShooterSpawnerData()
                {
                    bulletsPending = bulletsPending + 1,
                    position = position,
                    direction = math.normalize(direction),
                    inacuracy = inacuracy,
                    speed = speed,
                    maxDistance = maxDistance,
                    disBetweenShots = disBetweenShots,
                };

                eManager.SetComponentData(shooterEntity, spawnerData);
            }
        }
    }
}
