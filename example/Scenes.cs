/*
 * Builds in code the objects, components, inspector values and event wiring of the three scenes
 * the game loads. Register creates the shared audio mixer and gives EngineHost each scene's name,
 * build index and builder method. CombinedTest first bakes the authoring data into the default ECS
 * world and then builds the managers, the flight and strategy modes, the station, the HUD and the
 * pause menu. It links these parts through UnityEvent listeners. Small helpers create objects,
 * prefabs and components, and Add sets fields, private ones included, by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Level;
using Resources;
using Spaceshooter;
using Swarm;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The host's part of the scenes the game loads: the objects, components, inspector values and
/// event wiring that the scene files would hold. Prefabs are plain GameObjects; art is left blank.
/// </summary>
public static class Scenes
{
    /// <summary>The mixer asset every scene's settings loader points at.</summary>
    public static AudioMixer Mixer;

    public static void Register()
    {
        // A single mixer instance is shared by every settings loader and read back by Show. A
        // second Register replaces it.
        Mixer = new AudioMixer();
        EngineHost.RegisterScene("MainMenuScene", 0, MainMenu);
        EngineHost.RegisterScene("CombinedTest", 1, CombinedTest);
        EngineHost.RegisterScene("GameOverScene", 3, GameOver);
    }

    static void MainMenu()
    {
        // Add writes the loader's field named "mixer" directly, whether it is public or private.
        Add<PlayerPrefsSettingsLoaderScript>(Obj("SettingsLoader"), "mixer", Mixer);
        var canvas = Obj("MainMenuCanvas");
        Button(canvas, "MainMenuButton");
        Button(canvas, "EndGameButton");
        Button(canvas, "InstructionsButton");
        Button(canvas, "SettingsButton");
        // Both panels start inactive under the canvas. The menu script below gets them through its
        // container fields.
        var instructions = Obj("InstructionsPanel", canvas, false);
        Button(instructions, "CloseInstructionsButton");
        var settings = Obj("SettingsPanel", canvas, false);
        Button(settings, "CloseSettingsButton");
        Add<MainMenuUiDocScript>(canvas, "instructionsContainerImg", instructions, "settingsContainerImg", settings);
    }

    static void GameOver()
    {
        var canvas = Obj("GameOverCanvas");
        Button(canvas, "MainMenuButton");
        Button(canvas, "RetryButton");
        Button(canvas, "QuitGameButton");
        // The game over script gets no inspector values here.
        canvas.AddComponent<GameOverUiDocScript>();
    }

    static void CombinedTest()
    {
        var turretSettings = new[]
        {
            Turret(BuildingTypes.BasicTurret, "Basic turret", 0, new[] { Cost(ResourceType.Resources0, 10) }),
            Turret(BuildingTypes.GrenadeTurret, "Grenade turret", 12, new[] { Cost(ResourceType.Resources0, 20), Cost(ResourceType.Resources1, 5) }),
        };
        var buildings = new[]
        {
            new BuildingSettings
            {
                BuildingPrefab = Prefab("ResourceMinerPrefab"),
                costs = new[] { Cost(ResourceType.Resources0, 5) },
                buildingOptionInfo = Option(BuildingTypes.ResourceMiner, BuildingClassTypes.Utility, "Resource miner", "Mines its asteroid's resource."),
            }
        };
        // The authoring data is baked before any manager is created. UIDataHolder then gets the
        // same turret and building arrays that were baked.
        Bake(turretSettings, buildings);

        // Managers
        var manager = Obj("GameManager");
        manager.AddComponent<ResourceAuthoring>();
        manager.AddComponent<ResourceBridge>();
        Add<PlayerPrefsSettingsLoaderScript>(manager, "mixer", Mixer);
        var dataHolder = manager.AddComponent<UIDataHolder>();
        dataHolder.buildings = buildings;
        dataHolder.TurretSettings = turretSettings;
        manager.AddComponent<InputBridge>();
        manager.AddComponent<AsteroidSpawnHelper>();
        var waves = manager.AddComponent<WaveManager>();
        // Two scripted waves: the first spawns 6 STANDARD boids and 4 ANTIPLAYER boids on opposite
        // sides, and the second spawns 6 ANTITURRET boids.
        waves.ScriptedWaves = new List<WaveData>
        {
            Wave(Swarm(BoidType.STANDARD, new Vector3(300, 0, 300), 6), Swarm(BoidType.ANTIPLAYER, new Vector3(-300, 0, 300), 4)),
            Wave(Swarm(BoidType.ANTITURRET, new Vector3(0, 50, -400), 6)),
        };
        waves.BeginningEnemyCount = 20;
        waves.AdditionalEnemiesPerWave = 5;
        waves.EnemyCountVelocity = 1;
        waves.SpawnDistance = 500;
        // Each spawn effect removes itself 3 seconds after it wakes.
        waves.DefaultSpawnVfx = Effect("SpawnVfx", 3);

        // Anchors and the cinematic camera
        var actionCamPos = Obj("ActionCamPos");
        actionCamPos.transform.position = new Vector3(0, 5, -175);
        var strategyCamPos = Obj("StrategyCamPos");
        strategyCamPos.transform.position = new Vector3(0, 300, -300);
        strategyCamPos.transform.rotation = Quaternion.Euler(45, 0, 0);
        var gameOverCamPos = Obj("GameOverCamPos");
        gameOverCamPos.transform.position = new Vector3(0, 80, -120);
        // The game over anchor is turned to face the world origin.
        gameOverCamPos.transform.LookAt(Vector3.zero);

        // Flight mode: the camera, the ship and its HUD
        var actionMode = Obj("ActionMode");
        var mainCamera = Obj("Main Camera", actionMode);
        // The camera starts at the action anchor (0, 5, -175), 25 units behind and 5 above the
        // ship at (0, 0, -150).
        mainCamera.transform.position = actionCamPos.transform.position;
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CameraBridge>();
        var cursorIcon = Obj("CursorIcon", actionMode);
        var velocityIcon = Obj("VelocityIcon", actionMode);
        var aimIcon = Obj("AimIcon", actionMode);
        var forwardIcon = Obj("ForwardIcon", actionMode);

        var ship = Obj("Ship", actionMode);
        ship.transform.position = new Vector3(0, 0, -150);
        ship.AddComponent<Rigidbody>();
        ship.AddComponent<Collider>().radius = 5;
        var plane = ship.AddComponent<SpacePlaneController>();
        var shooter = ship.AddComponent<ShooterBehaviour>();
        Add<SpacePlaneInput>(ship, "cursorIcon", cursorIcon, "velocityIcon", velocityIcon, "aimIcon", aimIcon, "forwardIcon", forwardIcon)
            .inputActions = new Controls().asset;
        var playerBridge = ship.AddComponent<PlayerBridge>();
        ship.AddComponent<PlayerDeathHandler>().DeathVfx = Prefab("DeathVfx");
        var audio = ship.AddComponent<PlayerAudio>();
        audio.flight = plane;
        audio.shooter = shooter;
        // Each audio source sits on its own child object of the ship, so the six sounds play
        // independently.
        audio.engineSource = Obj("EngineSound", ship).AddComponent<AudioSource>();
        audio.thrusterSource = Obj("ThrusterSound", ship).AddComponent<AudioSource>();
        audio.stabalizerSource = Obj("StabalizerSound", ship).AddComponent<AudioSource>();
        audio.shootingSource = Obj("ShootingSound", ship).AddComponent<AudioSource>();
        audio.overheatSource = Obj("OverheatSound", ship).AddComponent<AudioSource>();
        audio.readySource = Obj("ReadySound", ship).AddComponent<AudioSource>();
        var exhaust = Obj("Exhaust", ship);
        exhaust.AddComponent<MeshRenderer>();
        exhaust.AddComponent<ExhaustEffects>();
        var shipHealth = HealthBar(actionMode, "ShipHealthBar", 500);
        // Every health change the player bridge reports is passed to the ship's bar.
        playerBridge.OnHealthChange.AddListener(shipHealth.UpdateHelth);

        // Strategy mode: the orbit camera, the placers and the build menu
        var strategyMode = Obj("StrategyMode", null, false);
        var strategyCamera = Obj("StrategyCamera", strategyMode);
        strategyCamera.AddComponent<Camera>();
        var orbit = strategyCamera.AddComponent<OrbitCam>();
        orbit.minDistance = 50;
        orbit.maxDistance = 800;
        // The orbit camera starts at 400, between its limits of 50 and 800.
        orbit.currentDistance = 400;
        orbit.moveSpeed = 0.5f;
        orbit.zoomSpeed = 20;

        var turretPlacer = Obj("TurretPlacer", strategyMode).AddComponent<TurretPlacer>();
        // Each model prefab holds its renderer on a child named "Mesh". The models are listed in
        // the same order as turretSettings: basic first, then grenade.
        turretPlacer.TurretModelPrefabs = new[] { Prefab("BasicTurretModel", "Mesh", typeof(MeshRenderer)), Prefab("GrenadeTurretModel", "Mesh", typeof(MeshRenderer)) };
        turretPlacer.previewMaterial = new Material();
        turretPlacer.GroundIndicator = Prefab("GroundIndicator");
        var structurePlacer = Obj("StructurePlacer", strategyMode).AddComponent<StructurePlacementHelper>();

        var buildCanvas = Obj("BuildCanvas", strategyMode);
        var tabs = buildCanvas.AddComponent<TabSettings>();
        // A choice in the Combat tab goes to the turret placer, and a choice in the Utility tab
        // goes to the structure placer.
        tabs.tabItems.Add(Tab(BuildingClassTypes.Combat, turretPlacer.TrySelectFromUI));
        tabs.tabItems.Add(Tab(BuildingClassTypes.Utility, structurePlacer.SelectBuilding));
        var ui = buildCanvas.AddComponent<GameEditModeCanvasUIScript>();
        buildCanvas.AddComponent<AudioSource>();
        // The arguments run first, so BuildPanel is created first and Content last, as the deepest
        // child. The option buttons are placed under Content.
        var scrollContent = Obj("Content", Obj("Mask", Obj("Viewport", Obj("ScrollView", Obj("BuildPanel", buildCanvas)))));
        ui.scrollViewContainer = scrollContent;
        ui.infoBarDescText = Text(buildCanvas, "InfoBarDescText").gameObject;
        ui.costContentsLayout = Obj("CostContents", buildCanvas);
        ui.resourceInfoContentsLayout = Obj("ResourceInfoContents", buildCanvas);
        ui.tabsLayout = Obj("TabsLayout", buildCanvas);
        ui.structurePlacer = structurePlacer;
        // The stats window starts hidden, and its icon and three texts sit on the window itself or
        // on its children.
        var statsWindow = Obj("BuildingStatsWindow", buildCanvas, false).AddComponent<BuildingStatsWindowUpdate>();
        statsWindow.Icon = statsWindow.gameObject.AddComponent<RawImage>();
        statsWindow.BuildingName = Text(statsWindow.gameObject, "BuildingName");
        statsWindow.BuildingStats = Text(statsWindow.gameObject, "BuildingStats");
        statsWindow.BuildingDescription = Text(statsWindow.gameObject, "BuildingDescription");
        ui.buildingStatsWindow = statsWindow;
        ui.buildingOptionImgBtnPrefab = Prefab("BuildingOptionButton", typeof(RawImage), typeof(Button), typeof(BuildingOptionBtnScript));
        // The listener is the script's method on the prefab object itself, not on a later copy.
        Wire(ui.buildingOptionImgBtnPrefab, b => b.GetComponent<BuildingOptionBtnScript>().onSelectOption);
        ui.tabBtnPrefab = Prefab("TabButton", typeof(RawImage), typeof(Button), typeof(BuildingClassTypesTabBtnScript));
        Wire(ui.tabBtnPrefab, b => b.GetComponent<BuildingClassTypesTabBtnScript>().onPressBuildingClassTypesBtn);
        ui.resourceAmtTextPrefab = Prefab("ResourceAmountText", typeof(TextMeshProUGUI));
        ui.resourceIconPrefab = Prefab("ResourceIcon", typeof(Image));
        ui.antimatterSprite = new Sprite();
        ui.steelSprite = new Sprite();
        ui.plasmaSprite = new Sprite();

        var modes = Obj("InteractionModes").AddComponent<InteractionMethodToggle>();
        modes.ActionMode = actionMode;
        modes.StrategyMode = strategyMode;
        modes.CineCam = Obj("CineCam");
        modes.CineCam.AddComponent<Camera>();
        modes.ActionModeCamTransform = actionCamPos.transform;
        modes.StrategyModeCamTransform = strategyCamPos.transform;
        modes.GameOverCamPosTransform = gameOverCamPos.transform;
        modes.PositionTransition = AnimationCurve.Linear(0, 0, 1, 1);
        // Linear 0→1 curves make the camera's position and rotation move at a steady rate through
        // each transition.
        modes.RotationTransition = AnimationCurve.Linear(0, 0, 1, 1);

        // The station, its hangar and its health bar
        var station = Obj("Station");
        var stationBridge = station.AddComponent<StationBridge>();
        var stationModel = Obj("StationModel", station);
        stationModel.AddComponent<SimpleRotator>().rotationSpeed = 10;
        var stationDeath = station.AddComponent<StationDeath>();
        stationDeath.SmallExplosion = Effect("SmallExplosion", 1);
        stationDeath.LargeExplosion = Effect("LargeExplosion", 5);
        stationDeath.sizeRange = new Vector2(1, 3);
        stationDeath.distVariance = new Vector2(0.5f, 1.5f);
        stationDeath.timeingRange = new Vector2(0.1f, 0.4f);
        stationDeath.StationModel = stationModel;
        var hangar = Obj("Hangar", station);
        // The hangar sits 60 units along x from the station and is a trigger with radius 3.
        hangar.transform.localPosition = new Vector3(60, 0, 0);
        var hangarCollider = hangar.AddComponent<Collider>();
        hangarCollider.radius = 3;
        hangarCollider.isTrigger = true;
        var hangarTrigger = hangar.AddComponent<HangaTrigger>();
        hangarTrigger.IsRespawnHanger = true;
        var hangars = Obj("HangarManager").AddComponent<HangarManager>();
        hangars.hangarTriggerAreas = new[] { hangar };
        // Entering the hangar switches to strategy mode first and then disables the hangars. The
        // launch button below reverses both steps in the same order.
        hangarTrigger.OnEnterHangar.AddListener(modes.SwitchToStrategy);
        hangarTrigger.OnEnterHangar.AddListener(hangars.DisableHangars);
        var launch = Button(buildCanvas, "LaunchButton");
        launch.onClick.AddListener(modes.SwitchToFlightMode);
        launch.onClick.AddListener(hangars.EnableHangars);

        var hud = Obj("HUD");
        var killCount = hud.AddComponent<KillCountUpdate>();
        killCount.KillCountText = Text(hud, "KillCountText");
        // Each wave spawn also reaches the kill counter.
        waves.OnWaveSpawn.AddListener(killCount.OnWaveSpawnCallback);
        var stationHealth = HealthBar(hud, "StationHealthBar", 500);
        stationBridge.OnHealthChange.AddListener(stationHealth.UpdateHelth);
        // When the station dies, its explosion sequence starts first and then the game over switch
        // runs.
        stationBridge.OnDeath.AddListener(stationDeath.OnDeathPlay);
        stationBridge.OnDeath.AddListener(modes.SwitchToGameOver);

        // Pause menu
        var pauseCanvas = Obj("PauseCanvas", null, false);
        Button(pauseCanvas, "MainMenuButton");
        Button(pauseCanvas, "EndGameButton");
        Button(pauseCanvas, "SettingsButton");
        var pauseSettings = Obj("SettingsPanel", pauseCanvas, false);
        Button(pauseSettings, "CloseSettingsButton");
        var pauseMenu = Add<GamePausedUIDocScript>(pauseCanvas, "settingsContainerImg", pauseSettings);
        // The toggle script holds the pause menu script that Add returns.
        Obj("MenuToggle").AddComponent<GameSceneToggleMenuScript>().gamePausedCanvas = pauseMenu;
    }

    /// <summary>
    /// The subscene: the authoring objects baked into the default world.
    /// </summary>
    static void Bake(TurretEditorSettings[] turretSettings, BuildingSettings[] buildings)
    {
        var bullets = Authoring<BulletAuthor>("Bullets");
        // Arguments are type, speed, lifetime, damage and area. The third entry is a player bullet
        // with a damage area of 15.
        bullets.bullet = new[]
        {
            Bullet(EntityTypes.PlayerBullet, 250, 4, 10, 0),
            Bullet(EntityTypes.EnemyBullet, 120, 5, 5, 0),
            Bullet(EntityTypes.PlayerBullet, 150, 4, 10, 15),
        };
        Authoring<TurretAuthoring>("Turrets").EditorSettings = turretSettings;
        Authoring<BuildingAuthor>("Buildings").buildings = buildings;
        Authoring<ParticleBacker>("Particles").particlePrefab = new[] { Prefab("DeathParticle"), Prefab("BulletHitParticle"), Prefab("TurretDeathParticle") };
        var clips = new List<AudioAuthoring.AudioClipSettings>();
        // Enum.GetValues returns the values sorted by number, so the buffer gets one clip per
        // sound type in that order. Each clip lives 1 second.
        foreach (DOTSAudioManager.AudioTypes type in Enum.GetValues(typeof(DOTSAudioManager.AudioTypes)))
            clips.Add(new AudioAuthoring.AudioClipSettings { AudioPrefab = Prefab(type + "Sound"), Lifetime = 1 });
        Authoring<AudioAuthoring>("Audio").AudioClips = clips.ToArray();
        var asteroids = Authoring<AsteroidAuthor>("AsteroidField");
        // The rock asteroids give Resources0 at a rate of 2, and the crystal asteroids give
        // Resources1 at a rate of 1.
        asteroids.AsteroidSettings = new[] { Asteroid("RockAsteroid", ResourceType.Resources0, 2), Asteroid("CrystalAsteroid", ResourceType.Resources1, 1) };
        asteroids.AsteroidAmmount = 12;
        asteroids.ScaleRange = new Vector2(1, 2);
        asteroids.torusRadius = 450;
        asteroids.ellipseMajorAxis = 60;
        asteroids.ellipseMinorAxis = 20;
        var swarm = Authoring<LevelSettings>("SwarmSettings");
        var boids = new List<LevelSettings.BoidTypeSettings>();
        // Each BoidType gets one entry, with a prefab named after it, for example STANDARD gives
        // "STANDARDBoid".
        foreach (BoidType type in Enum.GetValues(typeof(BoidType)))
            boids.Add(new LevelSettings.BoidTypeSettings { prefab = Prefab(type + "Boid"), settings = BoidSettings(type) });
        swarm.boids = boids.ToArray();

        // Every queued authoring object is baked in one call into the default world. The static
        // list is then cleared so a later load of this scene does not bake the old objects again.
        Baking.Bake(World.DefaultGameObjectInjectionWorld, authoringObjects.ToArray());
        authoringObjects.Clear();
    }

    static readonly List<GameObject> authoringObjects = new List<GameObject>();

    static T Authoring<T>(string name) where T : MonoBehaviour
    {
        // The component goes on a new prefab from EngineHost, and its object waits in the list
        // until Bake runs.
        var component = Prefab(name).AddComponent<T>();
        authoringObjects.Add(component.gameObject);
        return component;
    }


    static BoidSettingData BoidSettings(BoidType type)
    {
        var settings = ScriptableObject.CreateInstance<BoidSettingData>();
        // FAST boids move at 45, SLOW boids at 20 and every other type at 30.
        settings.moveSpeed = type == BoidType.FAST ? 45 : type == BoidType.SLOW ? 20 : 30;
        settings.rateOfFire = 0.5f;
        settings.fireCone = 30;
        settings.drops = new[] { Cost(ResourceType.Resources0, 5) };
        // Every boid type gets 20 health and drops 5 of Resources0.
        settings.healthData = new HealthComponentData { CurrentHealth = 20, MaxHealth = 20 };
        return settings;
    }

    static AsteroidSettingsData Asteroid(string name, ResourceType type, float rate)
    {
        var prefab = Prefab(name);
        prefab.AddComponent<CollidableData>().Size = 6;
        // The mounting point is raised 6 units, the same as the collidable size set just above.
        var mount = Obj("MountingPoint", prefab);
        mount.transform.localPosition = new Vector3(0, 6, 0);
        mount.AddComponent<MountingPoint>();
        return new AsteroidSettingsData { prefab = prefab, resourceType = type, gatheringRate = rate };
    }

    /// <summary>
    /// The prefab name joins the type name and "Bullet", so both PlayerBullet entries ask for a
    /// prefab of the same name.
    /// </summary>
    static BulletTypeData Bullet(EntityTypes type, float speed, float lifeTime, float damage, float area) => new BulletTypeData
    {
        bulletPrefab = Prefab(type + "Bullet"),
        bulletSpeed = speed,
        bulletLifeTime = lifeTime,
        bulletDamage = damage,
        bulletDamageArea = area,
        entityType = type,
    };

    static TurretEditorSettings Turret(BuildingTypes type, string name, float damageArea, Resource[] costs)
    {
        // The two turrets share everything set here: 3-round bursts 0.1 apart, a fire delay of 1,
        // a range of 400 and 50 health. Only the cost, name and damage area passed in differ.
        var settings = ScriptableObject.CreateInstance<BaseTurret>();
        settings.costs = costs;
        settings.BurstRounds = 3;
        settings.burstDelta = 0.1f;
        settings.FireDelay = 1;
        settings.TargetingDistance = 400;
        settings.RotationSpeed = 5;
        settings.HealthComponent = new HealthComponentData { CurrentHealth = 50, MaxHealth = 50 };
        settings.CollisionTagData = new CollisionTagData { entityType = EntityTypes.Turret, radius = 4 };
        return new TurretEditorSettings
        {
            Turretprefab = Prefab(type + "Prefab"),
            turretSettings = settings,
            bulletData = new BulletTypeData { bulletPrefab = Prefab(type + "Bullet"), bulletSpeed = 200, bulletLifeTime = 3, bulletDamage = 10, bulletDamageArea = damageArea, entityType = EntityTypes.Bullet },
            buildingOptionInfo = Option(type, BuildingClassTypes.Combat, name, "Shoots the nearest enemy."),
        };
    }

    static BuildingOptionInformation Option(BuildingTypes type, BuildingClassTypes classType, string name, string description) => new BuildingOptionInformation
    {
        buildingType = type,
        buildingClassType = classType,
        buildingName = name,
        buildingDesc = description,
        buildingStatsText = name + " stats",
        thumbnail = new Texture(),
    };

    static Resource Cost(ResourceType type, double amount) => new Resource { type = type, ammount = amount };

    /// <summary>
    /// Each wave waits 3 seconds afterwards and uses a clearance boid count of 0.
    /// </summary>
    static WaveData Wave(params SwarmSpawnData[] swarms) => new WaveData { SwarmsToSpawn = new List<SwarmSpawnData>(swarms), WaveDownTime = 3, WaveClearnaceBoidCount = 0 };

    /// <summary>
    /// Each swarm spreads over a radius of 20 and uses a delay of 1 before spawning and 2 after.
    /// </summary>
    static SwarmSpawnData Swarm(BoidType type, Vector3 position, uint count) => new SwarmSpawnData
    {
        position = position, radius = 20, DelayBeforeSpawn = 1, DelayAfterSpawn = 2, boidType = type, count = count,
    };

    static TabItem Tab(BuildingClassTypes classType, UnityAction<BuildingOptionInformation> callback)
    {
        // Each tab gets its own new event, so the two callbacks never share one listener list.
        var item = new TabItem { classType = classType, thumbnail = new Texture(), interactionCallback = new UnityEvent<BuildingOptionInformation>() };
        item.interactionCallback.AddListener(callback);
        return item;
    }

    /// <summary>
    /// Only the maximum health is set. The fill colour blends from red to green as health changes.
    /// </summary>
    static HealthBar HealthBar(GameObject parent, string name, int maxHealth)
    {
        var bar = Obj(name, parent).AddComponent<HealthBar>();
        bar.healthBar = bar.gameObject.AddComponent<Image>();
        bar.MaxHealth = maxHealth;
        bar.UseColorLearp = true;
        bar.Color0 = Color.red;
        bar.Color1 = Color.green;
        return bar;
    }

    /// <summary>A prefab button's onClick calls a method of the prefab itself; clones call their own.</summary>
    static void Wire(GameObject prefab, Func<GameObject, UnityAction> method) => prefab.GetComponent<Button>().onClick.AddListener(method(prefab));

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        // The active flag is set after parenting, and false hides the object together with all its
        // children.
        go.SetActive(active);
        return go;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = EngineHost.NewPrefab(name);
        foreach (var type in components)
            prefab.AddComponent(type);
        return prefab;
    }

    /// <summary>A visual effect prefab that removes itself after its lifetime.</summary>
    static GameObject Effect(string name, float lifetime)
    {
        var effect = Prefab(name);
        var die = effect.AddComponent<DieAfterTime>();
        // The timer starts when the copy wakes, so each spawned effect removes itself after the
        // given lifetime without any other call.
        die.startTimnerOnAwake = true;
        die.delay = lifetime;
        return effect;
    }

    static GameObject Prefab(string name, string child, Type component)
    {
        var prefab = EngineHost.NewPrefab(name);
        // The component goes on a single child with the given name, not on the prefab root.
        Obj(child, prefab).AddComponent(component);
        return prefab;
    }

    static Button Button(GameObject parent, string name) => Obj(name, parent).AddComponent<Button>();

    static TextMeshProUGUI Text(GameObject parent, string name) => Obj(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>Adds a component and sets its serialized fields, private ones included, by name.</summary>
    static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component
    {
        var component = go.AddComponent<T>();
        // The values come in name-value pairs: Add<T>(go, "mixer", Mixer) sets one field. An odd
        // count or an unknown field name throws, and private fields declared in a base class are
        // not found.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
            typeof(T).GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(component, fieldsAndValues[i + 1]);
        return component;
    }
}
