/*
 * Runs the game without a window and takes its input as text. Main starts the host, then passes
 * each line of standard input to Execute and writes whatever it returns. Start loads the game
 * scripts, resets the engine host, registers the scene builders and loads the main menu. Execute
 * splits a line into words and simulates clicks, pointer events, input actions and frames against
 * the live objects of EngineHost. Show prints a snapshot of the scene, the UI, the ECS singletons,
 * the entity counts, the ship and the mixer. Start must run first because Show reads Scenes.Mixer,
 * which Register creates.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Resources;
using Spaceshooter;
using Swarm;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The start: loads the main menu, then reads typed commands from standard input until its end or
/// until the game quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        // The quit flag is checked before each read, so a command that quits the game ends the
        // loop without waiting for another line. A null from ReadLine means the end of input and
        // also ends the loop.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            Console.Write(Host.Execute(line));
    }
}

/// <summary>
/// The host's part: the engine, the scenes, and the typed commands of a player.
/// </summary>
public static class Host
{
    public static void Start()
    {
        // The game's scripts are loaded before the world looks for their systems, as at the engine's start.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WaveManager).TypeHandle);
        EngineHost.Reset();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
        // One frame runs straight after the load request, so the menu scene is in place before the
        // first command is read.
        EngineHost.Frame();
    }

    /// <summary>
    /// Runs one command: frames N, click NAME, hover NAME, leave NAME, press ACTION [X [Y]],
    /// release ACTION, mouse X Y, show. NAME may end in [i] for the i-th active object of that name.
    /// Returns what the command prints.
    /// </summary>
    public static string Execute(string line)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps. "
        // click   X " gives ["click", "X"], and a blank line gives no words and prints nothing.
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        // Every word from the third on is parsed as an invariant-culture float for every command,
        // so "1.5" reads the same under any locale. A third word that is not a number throws, even
        // for commands that never use the numbers.
        var numbers = words.Skip(2).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "frames":
                // A missing count throws, and no message is returned.
                EngineHost.RunFrames(int.Parse(words[1]));
                return "";
            case "click":
                var button = Named(words[1])?.GetComponent<Button>();
                // A disabled button is reported the same way as a missing one, so a click never
                // fires a button the player could not press.
                if (button == null || !button.interactable)
                    return "no button " + words[1] + "\n";
                // Calls the listeners directly, in the order they were added, without going
                // through an event system.
                button.onClick.Invoke();
                return "";
            case "hover":
            case "leave":
                var element = Named(words[1]);
                if (element == null)
                    return "no object " + words[1] + "\n";
                // The Where clause decides which loop runs: hover calls every enter handler on the
                // object and leave calls every exit handler. Components on child objects are not
                // reached, and each call gets a fresh, empty event.
                foreach (var handler in element.GetComponents<IPointerEnterHandler>().Where(_ => words[0] == "hover"))
                    handler.OnPointerEnter(new PointerEventData());
                foreach (var handler in element.GetComponents<IPointerExitHandler>().Where(_ => words[0] == "leave"))
                    handler.OnPointerExit(new PointerEventData());
                return "";
            case "press":
                // The value sent depends on how many numbers follow. "press Fire" sends 1f, "press
                // Throttle 0.5" sends 0.5f and "press Move 1 -1" sends Vector2(1, -1). Any numbers
                // after the second are ignored.
                InputSystem.Press(words[1], numbers.Length == 0 ? 1f : numbers.Length == 1 ? numbers[0] : new Vector2(numbers[0], numbers[1]));
                return "";
            case "release":
                InputSystem.Release(words[1]);
                return "";
            case "mouse":
                // X is the second word and Y is the first parsed number (the third word), so
                // "mouse 400 300" gives (400, 300). A missing Y throws.
                var position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), numbers[0]);
                InputSystem.MoveMouse(position);
                // After the pointer moves, the same position is also fed to the MouseMove action,
                // so code that reads the action sees the move too.
                InputSystem.Press("MouseMove", position);
                return "";
            case "show":
                return Show();
            default:
                return "unknown command " + words[0] + "\n";
        }
    }

    /// <summary>The active object with that name; "Name[i]" picks the i-th of them.</summary>
    public static GameObject Named(string name)
    {
        int index = 0;
        // "Ship[2]" gives index 2 and the name "Ship", which picks the third active object with
        // that name. An index that is not a number throws.
        if (name.EndsWith("]") && name.Contains('['))
        {
            index = int.Parse(name[(name.IndexOf('[') + 1)..^1]);
            name = name[..name.IndexOf('[')];
        }
        // The search uses the order of LiveObjects and counts only active objects. It returns null
        // when fewer objects match than the index needs.
        return EngineHost.LiveObjects.Where(o => o.name == name && o.activeInHierarchy).Skip(index).FirstOrDefault();
    }

    /// <summary>What a player would see and what the jobs changed.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        var live = EngineHost.LiveObjects.Where(o => o.activeInHierarchy).ToList();
        // Paused is read from the first GameStateMgmtScript found, and it shows false when there
        // is none.
        text.AppendLine($"scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}  paused: {UnityEngine.Object.FindObjectOfType<GameStateMgmtScript>()?.gamePaused ?? false}  " +
                        $"timeScale: {Time.timeScale}  cursor: {Cursor.lockState} visible={Cursor.visible}  time: {Time.time:F2}");
        // Only root objects are listed, and each name appears once even if several roots share it.
        text.AppendLine("active: " + string.Join(", ", live.Where(o => o.transform.parent == null).Select(o => o.name).Distinct()));
        foreach (var label in live.SelectMany(o => o.GetComponents<TextMeshProUGUI>()).Where(t => !string.IsNullOrEmpty(t.text)))
            text.AppendLine($"text {label.name}: {label.text.Replace("\r\n", " / ")}");
        foreach (var bar in live.SelectMany(o => o.GetComponents<HealthBar>()))
            text.AppendLine($"healthbar {bar.name}: {bar.HealthAmmount:F2} ({bar.CurrentHelath}/{bar.MaxHealth}) fill={bar.healthBar.fillAmount:F2}");
        // Disabled buttons are listed too, and repeated names are kept.
        var buttons = live.Where(o => o.GetComponent<Button>() != null).Select(o => o.name).ToList();
        text.AppendLine("buttons: " + string.Join(", ", buttons));

        var world = World.DefaultGameObjectInjectionWorld;
        // With no default world the whole ECS section is left out.
        if (world != null)
        {
            text.AppendLine("bank: " + (Query<ResourceBank>(world, out var bank) ? bank.ToText() : "none"));
            if (Query<GameStats>(world, out var stats))
                text.AppendLine($"stats: wave={stats.Wave} kills={stats.EnemyKills} turretsAlive={stats.TurretsAlive} turretsLost={stats.TurretsLost} " +
                                $"turretsPlaced={stats.TurretsPlaced} bulletsFired={stats.BulletsFired} bulletsHit={stats.BulletsHit}");
            if (Query<BoidInfo>(world, out var boidInfo))
                text.AppendLine($"boid count: {boidInfo.currentBoidCount}");
            // The bullet components are copied out with a temporary allocator so the counts below
            // can use LINQ. Turret rounds use EntityTypes.Bullet, so they count as player bullets.
            var bullets = world.EntityManager.CreateEntityQuery(typeof(BulletData)).ToComponentDataArray<BulletData>(Unity.Collections.Allocator.Temp).ToArray();
            text.AppendLine($"entities: playerBullets={bullets.Count(b => b.entityType == EntityTypes.PlayerBullet || b.entityType == EntityTypes.Bullet)} " +
                            $"enemyBullets={bullets.Count(b => b.entityType == EntityTypes.EnemyBullet)} explosions={bullets.Count(b => b.entityType == EntityTypes.Explosion)} " +
                            $"boids={Count<BoidComponent>(world)} turrets={Count<TurretComponentData>(world)} buildings={Count<BuildingComponentData>(world)} " +
                            $"asteroids={Count<AsteroidComponentData>(world)} particles={Count<KillAfterTimeComponent>(world) - Count(world, SoundType)} " +
                            $"sounds={Count(world, SoundType)}");
        }
        // The search covers inactive objects too, so the ship line still appears with active=false
        // while its mode is hidden.
        var ship = EngineHost.LiveObjects.Select(o => o.GetComponent<SpacePlaneController>()).FirstOrDefault(c => c != null);
        if (ship != null)
        {
            var shooter = ship.GetComponent<ShooterBehaviour>();
            text.AppendLine($"ship: active={ship.gameObject.activeInHierarchy} pos={ship.transform.position} vel={ship._rigidbody.velocity} " +
                            $"forward={ship.transform.forward} engine={ship.EngineStrength:F2} reloading={shooter._isReloading}");
        }
        // Only the parameters that GetFloat reports are printed. When it reports none, the line
        // reads "defaults".
        var mixer = string.Join(" ", new[] { "MasterVolume", "AlliesVolume", "EnemiesVolume", "UIVolume", "PlayerVolume", "AmbienceVolume", "MiscVolume" }
            .Select(name => Scenes.Mixer.GetFloat(name, out var value) ? $"{name}={value}" : null).Where(s => s != null));
        text.AppendLine("mixer: " + (mixer.Length == 0 ? "defaults" : mixer));
        return text.ToString();
    }

    static string ToText(this ResourceBank bank) => $"R0={bank.Resources0:F1} R1={bank.Resources1:F1} R2={bank.Resources2:F1}";

    /// <summary>
    /// TryGetSingleton gives false unless exactly one entity has the component, and Show then
    /// prints "none" or skips the line.
    /// </summary>
    static bool Query<T>(World world, out T value) where T : struct, IComponentData => world.EntityManager.CreateEntityQuery(typeof(T)).TryGetSingleton(out value);

    static int Count<T>(World world) => Count(world, typeof(T));

    /// <summary>
    /// Builds a query on a single component type and counts every entity it matches.
    /// </summary>
    static int Count(World world, Type type) => world.EntityManager.CreateEntityQuery(type).CalculateEntityCount();

    /// <summary>The game's sound tag is internal to its assembly.</summary>
    static readonly Type SoundType = typeof(DOTSAudioManager).Assembly.GetType("AudioClipComponent");
}
