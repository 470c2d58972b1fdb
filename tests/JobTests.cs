/*
 * Drives the example game through the stub engine: the constructor seeds Random and calls
 * Example.Start, and each Play call splits a '|'-separated step list, hands every step in turn to
 * Example.Step and checks the screen text that the last step returns. State carries over between
 * Play calls within a test, so later assertions see what the earlier steps left behind. Engine
 * keeps its objects, routines and time in static fields, so the tests must run one at a time.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's own scene 0 with the example's own steps, as ../shared/JOBS.md lists the jobs.
public class JobTests
{
    /// <summary>
    /// The step prefixes build on each other: FirstFitted extends FirstWheel, AllFitted extends
    /// FirstFitted, and Driving extends AllFitted. A test can therefore replay any stage from a
    /// fresh start.
    /// </summary>
    const string FirstWheel = "9|2.32 W|0 E|0.6";
    const string FirstFitted = FirstWheel + "|0 mouse=180|0.5|1.2 W|0 E|1";
    const string AllFitted = FirstFitted + "|2 W|0 E|0.6|0 mouse=180|0.5|2.5 W|0 E|1|0 mouse=90|0.5|1.2 W|0 E|0.6|0 mouse=180|0.5|1.5 W|0 E|1"
        + "|0 mouse=90|0.5|13 W|0 E|0.6|0 mouse=180|0.5|16.25 W|0 E|1";
    const string Driving = AllFitted + "|0 E|4";

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with Random reseeded to 7 and
    /// a freshly started example.
    /// </summary>
    public JobTests()
    {
        UnityEngine.Random.InitState(7);
        Example.Start();
    }

    /// <summary>
    /// ToList forces every step to run in order, and only the last screen is returned; Split never
    /// yields an empty array, so Last always has an item.
    /// </summary>
    static string Play(string steps) => steps.Split('|').Select(Example.Step).ToList().Last();
    static Transform Player => Example.player.transform;
    static Transform Rover => Example.rover.transform;
    /// <summary>
    /// If no active object under t has a ParticleSystem, GetComponentInChildren gives null and
    /// reading emission throws.
    /// </summary>
    static float Dust(Transform t) => t.GetComponentInChildren<ParticleSystem>().emission.rateOverTime;
    /// <summary>
    /// Only root objects count, so a same-named object parented under another one is left out.
    /// </summary>
    static int Count(string name) => Engine.objects.Count(o => o.name == name && o.transform.parent == null);
    /// <summary>
    /// A screen line "marker 2 18m at (640, 300)" maps "2" to "18m"; the pattern takes a single
    /// digit, and ToDictionary throws if a number repeats.
    /// </summary>
    static Dictionary<string, string> Markers(string screen) =>
        Regex.Matches(screen, @"marker (\d) (\d+m) at \((\d+), (\d+)\)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

    [Fact]
    public void WakeUp()
    {
        Assert.DoesNotContain("objective", Play("8"));
        Assert.Contains("cursor=locked,hidden camera=Appear\nobjective: ○ Find lunar rover wheels | \n", Play("1"));
        Assert.Contains("objective: ○ Find lunar rover wheels | 0/4 wheels found", Play("3"));
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
    }

    [Fact]
    public void WalkAndTurn()
    {
        Assert.Contains("astronaut (0.0, 1.0, 50.0)", Play("9|2 W"));
        Assert.Equal(10, Dust(Player));
        Assert.True(Count("Footprint") > 10);
        // The precision argument of 3 compares to three decimal places: the camera rig sits 26
        // units behind the player on z.
        Assert.Equal(Player.position.z - 26, Camera.main.transform.parent.position.z, 3);
        Play("1 mouse=3");
        Assert.Equal(1, Dust(Player));
        Play("1 W");
        // The turn left the player facing about 180 degrees, so the next step of walking takes z
        // back from 50 into 24–30.
        Assert.InRange(Player.eulerAngles.y, 179, 181);
        Assert.InRange(Player.position.z, 24, 30);
    }

    [Fact]
    public void WheelMarkers()
    {
        var screen = Play("0");
        Assert.Equal(new Dictionary<string, string> { ["1"] = "60m", ["2"] = "18m", ["3"] = "46m" }, Markers(screen));
        foreach (Match m in Regex.Matches(screen, @"at \((\d+), (\d+)\)"))
        {
            Assert.InRange(int.Parse(m.Groups[1].Value), 211, 1709);
            Assert.InRange(int.Parse(m.Groups[2].Value), 118, 962);
        }
        Assert.Equal("311m", Markers(Play("9|2 W"))["4"]);
        // This screen comes after the earlier walk as well, and by then marker 1 is no longer
        // listed.
        Assert.False(Markers(Play("0.32 W|0 E|0.6")).ContainsKey("1"));
    }

    [Fact]
    public void PickUpAWheel()
    {
        Play("9|2.32 W|0 mouse=90|0.5|0 E|0.3");
        Assert.InRange(Player.eulerAngles.y, 15, 80);
        Assert.True(Engine.objects.First(o => o.tag == "Pickup").activeSelf);
        Assert.Contains("objective: ○ Bring the wheel back to rover | Install the wheel", Play("1"));
        // Single throws unless exactly one pickup is inactive, and that pickup must now be a child
        // of the player.
        Assert.Equal(Player, Engine.objects.Single(o => o.tag == "Pickup" && !o.activeSelf).transform.parent);
        Assert.Equal(20, Example.player.speed);
        // global:: is needed because the Rover property of this class hides the Rover type.
        Assert.True(global::Rover.radius.enabled);
    }

    [Fact]
    public void FitWheels()
    {
        Assert.Contains("objective: ○ Find lunar rover wheels | 1/4 wheels found", Play(FirstFitted));
        Assert.True(Rover.GetChild(0).GetComponent<MeshRenderer>().enabled && Rover.GetChild(0).GetChild(0).gameObject.activeSelf);
        Assert.False(Rover.GetChild(1).GetComponent<MeshRenderer>().enabled || global::Rover.radius.enabled);
        // The +1 also skips the '|' joining FirstFitted to the rest, so only the remaining wheels
        // are played on top of the state already reached.
        Assert.Contains("objective: ○ Enter the lunar rover | \n", Play(AllFitted.Substring(FirstFitted.Length + 1)));
        Assert.Empty(Markers(Play("0")));
    }

    [Fact]
    public void GetIntoTheRover()
    {
        Assert.Contains("objective: ○ Find fuel for spaceship", Play(Driving));
        Assert.Equal(Rover, Player.parent);
        Assert.All(Rover.GetComponentsInChildren<Light>(), light => Assert.True(light.enabled));
    }

    [Fact]
    public void Drive()
    {
        Play(Driving + "|2 W");
        Assert.InRange(Rover.position.x, 50, 70);
        Assert.Equal(25, Dust(Rover));
        Assert.All(Rover.GetComponentsInChildren<TrailRenderer>(), trail => Assert.True(trail.enabled));
        // Position goes through the stub's parent chain, so each of the first four children must
        // end at world y 4.2 ± 0.01.
        Assert.All(Enumerable.Range(0, 4), i => Assert.InRange(Rover.GetChild(i).position.y, 4.19f, 4.21f));
        Play("1 W A");
        Assert.InRange(Rover.eulerAngles.y, 270, 355);
        // Angles wrap at 360, so 340–345 means the child is turned 15–20 degrees the other way
        // from zero.
        Assert.InRange(Rover.GetChild(0).localEulerAngles.y, 340, 345);
        Assert.True(Rover.position.z > 35);
        Assert.Equal(Player.position.z - 26, Camera.main.transform.parent.position.z, 3);
    }

    [Fact]
    public void GetOut()
    {
        Assert.Contains("objective: ○ Enter the rover", Play(Driving + "|1 W|2|0 E|2"));
        Assert.Null(Player.parent);
        var before = Player.position;
        Play("1 W");
        Assert.True(Vector3.Distance(before, Player.position) > 20);
    }

    [Fact]
    public void HarmlessMistakesWithWheelsAndRover()
    {
        Assert.Contains("objective: ○ Find lunar rover wheels | 0/4 wheels found", Play("9|1.3 W|0 E|1"));
        Assert.Null(Player.parent);
        Play("1.02 W|0 E|0.6|0 E|1");
        // The dropped pickup lies 2 units from the player, and the rover's wheel count stays at 0.
        Assert.Equal(2, Vector3.Distance(Player.position, Engine.objects.First(o => o.tag == "Pickup").transform.position), 3);
        Assert.Equal(0, global::Rover.wheelCount);
        Assert.Equal("2m", Markers(Play("0"))["1"]);
        // Restarts the example as the constructor does, so Driving plays from the beginning again.
        Example.Start();
        Play(Driving + "|1 W|0 W E|1");
        Assert.Equal(Rover, Player.parent);
    }

    [Fact]
    public void TakeTheFuelTank()
    {
        Assert.Contains("camera=RoverTransition", Play(Driving + "|4 W"));
        Assert.False(CameraControler.enableControls);
        Assert.Contains("objective: ○ Return to the spaceship | Bring back the fuel tank safely.", Play("2"));
        Assert.True(CameraControler.enableControls);
        Assert.True(Example.rover.fuelTank.activeSelf);
        Assert.Empty(GameObject.FindGameObjectsWithTag("FuelTank"));
        // Compared to one decimal place.
        Assert.Equal(120, Rover.position.x, 1);
    }

    [Fact]
    public void ReachTheSpaceship()
    {
        Play(Driving + "|4 W|2");
        // Driving back with the tank reaches scene 1 with a free cursor, and a click returns to
        // scene 0.
        Assert.Contains("scene=1 cursor=free,shown", Play("7 S|1"));
        Assert.Contains("scene=0 cursor=locked,hidden camera=Appear", Play("click"));
    }

    [Fact]
    public void TheSpaceshipWithoutTheTankDoesNothing()
    {
        Assert.Contains("scene=0", Play(Driving + "|5 S|2"));
        Assert.True(Rover.position.x < -70);
    }

    [Fact]
    public void MeteorRain()
    {
        Play(FirstWheel + "|27");
        // Counts root "Meteor" objects; each must carry no Meteor script or Rigidbody, only an
        // enabled collider, and must lie near the ground within the z range.
        var meteors = Engine.objects.Where(o => o.name == "Meteor" && o.transform.parent == null).ToList();
        Assert.InRange(meteors.Count, 10, 24);
        Assert.All(meteors, m =>
        {
            Assert.Null(m.GetComponent<Meteor>());
            Assert.Null(m.GetComponent<Rigidbody>());
            Assert.True(m.GetComponent<Collider>().enabled);
            Assert.InRange(m.transform.position.y, 0, 1.5f);
            Assert.InRange(m.transform.position.z, -40, 160);
        });
        Assert.Equal(meteors.Count, Count("Explosion"));
        Assert.Equal(0, Count("Meteor sound"));
    }

    [Fact]
    public void Death()
    {
        Play("9");
        // The stub's Instantiate calls Awake on the copy immediately; the position is set
        // afterwards, 20 units above the player.
        UnityEngine.Object.Instantiate(Example.meteor).transform.position = Player.position + Vector3.up * 20;
        var screen = Play("0.5");
        Assert.Contains("cursor=free,shown", screen);
        Assert.Contains("death screen: [Restart]", screen);
        Assert.Equal(1, Count("Meteor sound"));
        Assert.True(Player.GetChild(0).gameObject.activeSelf && !Player.GetChild(1).gameObject.activeSelf);
        Assert.False(CameraControler.enableControls);
        // A further step after death puts the astronaut back at (0, 1, 0), and no root "Meteor
        // sound" remains.
        Assert.Contains("astronaut (0.0, 1.0, 0.0)", Play("1.5 W"));
        Assert.Equal(0, Count("Meteor sound"));
    }

    [Fact]
    public void RestartAndQuit()
    {
        var music = Example.player.music;
        var player = Example.player;
        Play("9|1 R");
        Assert.NotEqual(player, Example.player);
        // Load marked the old player destroyed, so the stub's == reports it equal to null. The
        // music survived the reload, so its root must be among the kept objects.
        Assert.True(player == null && music != null);
        Play("click");
        Assert.DoesNotContain("objective", Play("1"));
        Assert.Contains("objective", Play("7"));
        // Even after several reloads there is still only one root Music object.
        Assert.Equal(1, Count("Music"));
        UnityEngine.Object.Instantiate(Example.meteor).transform.position = Player.position + Vector3.up * 20;
        Play("1");
        player = Example.player;
        Assert.Contains("cursor=locked,hidden", Play("click|0"));
        Assert.True(player == null && music != null && Count("Music") == 1);
        Play("0 Escape");
        // Escape only sets Application.quitRequested, the flag Engine.Reset clears.
        Assert.True(Application.quitRequested);
    }
}
