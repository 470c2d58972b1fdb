// The example: Unity's part as the host. It sets up the Moon (scene 0) and the ending (scene 1), reads one step a line
// from standard input ("SECONDS [KEY ...] [mouse=N]" or "click"), runs the frames and prints what the screen shows.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Example
{
    /// <summary>
    /// Static handles that Build fills in so that Step and Show can reach the built scene. Build
    /// sets ui on every call, but sets player, rover and meteor only for a scene other than 1.
    /// </summary>
    public static PlayerControler player;
    public static Rover rover;
    public static UISys ui;
    public static GameObject meteor;

    public static void Main()
    {
        Start();
        // Each input line gives exactly one printed screen. The loop stops at the end of input, or
        // as soon as Application.Quit has set quitRequested.
        for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;) Console.WriteLine(Step(line));
    }

    public static void Start()
    {
        // Build is registered as the scene builder before scene 0 is loaded.
        Engine.Reset();
        Engine.buildScene = Build;
        Engine.Load(0);
    }

    public static string Step(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool click = words[0] == "click";
        // A click restarts only in the ending scene or while the death screen (canvas child 1) is
        // active. The buildIndex test comes first because the ending's canvas has no children for
        // GetChild(1) to index.
        if (click && (SceneManager.GetActiveScene().buildIndex == 1 || ui.transform.GetChild(1).gameObject.activeSelf)) ui.Restart();
        // Every word after the first, except mouse=N, must be a KeyCode name, or Enum.Parse
        // throws. Repeated keys collapse in the set, and the set replaces the previous step's
        // keys.
        Input.keys = words.Skip(1).Where(w => !w.StartsWith("mouse=")).Select(Enum.Parse<KeyCode>).ToHashSet();
        // The first mouse= value wins; with none, mouseX goes back to 0.
        Input.mouseX = words.Where(w => w.StartsWith("mouse=")).Select(w => float.Parse(w[6..])).FirstOrDefault();
        // Seconds become frames at 60 per second, rounded, with at least one: "2" gives 120
        // frames, and "0.005" rounds to 0 but still runs 1. A click always runs a single frame.
        int frames = click ? 1 : Math.Max(1, (int)Math.Round(float.Parse(words[0]) * 60));
        for (; frames > 0 && !Application.quitRequested; frames--) Engine.Frame();
        return Show();
    }

    static string Show()
    {
        string screen = $"t={Time.time:0.00} scene={SceneManager.GetActiveScene().buildIndex} cursor={(Cursor.lockState == CursorLockMode.Locked ? "locked" : "free")},{(Cursor.visible ? "shown" : "hidden")}";
        if (player == null) return screen;
        screen += $" camera={Camera.main.GetComponent<Animator>().trigger}";
        // Reads the hierarchy that Build creates. Canvas child 0 is the objective panel, child 1
        // is the death screen, and any children from index 2 on are read as markers. The objective
        // text's last child is its progress line.
        Transform canvas = ui.transform, panel = canvas.GetChild(0), objective = panel.GetChild(0);
        if (panel.gameObject.activeSelf)
            screen += $"\nobjective: {Text(objective)} | {Text(objective.GetChild(objective.childCount - 1))}";
        if (canvas.GetChild(1).gameObject.activeSelf) screen += "\ndeath screen: [Restart]";
        for (int i = 2; i < canvas.childCount; i++)
        {
            var marker = canvas.GetChild(i);
            if (marker.gameObject.activeSelf)
                screen += $"\nmarker {Text(marker.GetChild(0))} {Text(marker.GetChild(1))} at ({marker.position.x:0}, {marker.position.y:0})";
        }
        return screen + $"\nastronaut {player.transform.position} rover {rover.transform.position}";
    }

    static string Text(Transform t) => t.GetComponent<TextMeshProUGUI>().text;

    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0, string tag = "Untagged")
    {
        var o = new GameObject(name) { tag = tag };
        // With worldPositionStays false, the given x, y and z stay local to the parent; a null
        // parent makes a root object.
        o.transform.SetParent(parent, false);
        o.transform.localPosition = new Vector3(x, y, z);
        return o;
    }

    static Collider Box(GameObject o, Vector3 size, bool isTrigger)
    {
        var c = o.AddComponent<Collider>();
        c.size = size;
        c.isTrigger = isTrigger;
        return c;
    }

    static void Build(int scene)
    {
        var canvas = Make("Canvas", null);
        ui = canvas.AddComponent<UISys>();
        // The ending scene gets only the canvas with its UISys.
        if (scene == 1) return;

        var prefabs = Make("Prefabs", null).transform;
        // Keeping the Prefabs root inactive leaves every template under it (marker, footprint,
        // meteor, explosion, sound) inactive in the hierarchy.
        prefabs.gameObject.SetActive(false);
        var panel = Make("Objective", canvas.transform);
        panel.AddComponent<Animator>();
        panel.SetActive(false);
        var objective = Make("Objective text", panel.transform);
        objective.AddComponent<TextMeshProUGUI>();
        Make("Progress", objective.transform).AddComponent<TextMeshProUGUI>();
        Make("Death screen", canvas.transform).AddComponent<Animator>().gameObject.SetActive(false);
        var marker = Make("Marker", prefabs);
        Make("Number", marker.transform).AddComponent<TextMeshProUGUI>();
        Make("Distance", marker.transform).AddComponent<TextMeshProUGUI>();
        ui.bubbleUI = marker;

        var ground = Make("Ground", null, 0, -5, 0);
        ground.layer = 8;
        // The ground box is 10 high and centred at y -5, so its top is at y 0. The astronaut's
        // 2-high box at y 1 spans 0 to 2 and starts resting on it.
        Box(ground, new Vector3(4000, 10, 4000), false);

        var astronaut = Make("Astronaut", null, 0, 1, 0);
        player = astronaut.AddComponent<PlayerControler>();
        player.footParticle = Make("Footprint", prefabs).transform;
        player.music = Make("Music", null).AddComponent<AudioSource>();
        astronaut.AddComponent<Rigidbody>();
        Box(astronaut, new Vector3(2, 2, 2), false);
        Make("Ragdoll", astronaut.transform).SetActive(false);
        Make("Model", astronaut.transform).AddComponent<Animator>();
        Make("Dust", astronaut.transform).AddComponent<ParticleSystem>();

        var rig = Make("Camera rig", null, 0, 16, -26);
        rig.AddComponent<CameraControler>();
        var cam = Make("Main Camera", rig.transform, tag: "MainCamera");
        cam.transform.localRotation = Quaternion.Euler(15, 0, 0);
        cam.AddComponent<Camera>();
        cam.AddComponent<Animator>();
        // The depth mode field is not public, so reflection writes Depth into it.
        typeof(CameraDepthTextureMode).GetField("depthTextureMode", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(cam.AddComponent<CameraDepthTextureMode>(), DepthTextureMode.Depth);

        var roverObject = Make("Rover", null, 0, 5.75f, 30, "Rover");
        rover = roverObject.AddComponent<Rover>();
        rover.wheelTreshold = 4.2f;
        roverObject.AddComponent<Rigidbody>();
        Box(roverObject, new Vector3(8, 12, 8), true);
        for (int i = 0; i < 4; i++)
        {
            // Wheels 0 and 1 sit at x 2.5 and wheels 2 and 3 at x -2.5; even indices sit at z 2
            // and odd ones at z -2. All are 1.5 below the rover's centre.
            var wheel = Make("Wheel", roverObject.transform, i < 2 ? 2.5f : -2.5f, -1.5f, i % 2 == 0 ? 2 : -2);
            wheel.AddComponent<MeshRenderer>().enabled = false;
            wheel.AddComponent<TrailRenderer>();
            Make("Hub", wheel.transform).SetActive(false);
        }
        Make("Radius", roverObject.transform).AddComponent<SpriteRenderer>();
        Make("Headlight", roverObject.transform, 4, 0, 1).AddComponent<Light>();
        Make("Headlight", roverObject.transform, 4, 0, -1).AddComponent<Light>();
        Make("Dust", roverObject.transform).AddComponent<ParticleSystem>();
        rover.fuelTank = Make("Fuel tank", roverObject.transform, -2, 1, 0);
        rover.fuelTank.SetActive(false);

        foreach (var (x, z) in new[] { (0, 60), (0, -18), (32, 34), (0, 361) })
            Box(Make("Wheel", null, x, 1, z, "Pickup"), new Vector3(4, 4, 4), true);
        Box(Make("Fuel tank", null, 120, 1, 30, "FuelTank"), new Vector3(6, 6, 6), true);
        Box(Make("Spaceship", null, -60, 5, 30, "Spaceship"), new Vector3(20, 20, 20), true);

        meteor = Make("Meteor", prefabs);
        var script = meteor.AddComponent<Meteor>();
        // Ground is on layer 8, so the mask is 1 << 8 = 256 and holds only the ground's layer bit.
        script.lm = 1 << ground.layer;
        script.explosion = Make("Explosion", prefabs);
        script.explosion.AddComponent<ParticleSystem>();
        script.sound = Make("Meteor sound", prefabs);
        script.sound.AddComponent<AudioSource>();
        meteor.AddComponent<Rigidbody>();
        Box(meteor, new Vector3(3, 3, 3), false).enabled = false;
        Make("Meteor rain", null).AddComponent<MeteorRain>().meteor = new[] { meteor };
    }
}
