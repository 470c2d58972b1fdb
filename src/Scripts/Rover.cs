/*
 * Runs the lunar rover. It starts with four hidden wheels that AddWheel reveals one by one, and
 * once the player boards, StartRover turns on the headlights and lets Update read steering and
 * throttle. The rover moves along its local right axis flattened onto the ground plane, turning in
 * proportion to speed times steering angle. Every frame, driving or not, each wheel is raycast
 * down to rest on the terrain. Driving into a fuel tank and then into the spaceship each play a
 * camera animation through EquipTank: the first attaches the tank and the second loads scene 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Rover : MonoBehaviour
{
    private float _maxSpeed = 40;
    private float _acceleration = 3;
    private float _deceleration = 7;
    public float wheelTreshold;
    public static SpriteRenderer radius;
    public GameObject fuelTank;
    public static int wheelCount;
    public static Rover instance;
    /// <summary>
    /// Static so the player can read it and allow exiting only below 3; StartRover sets it to 0.
    /// </summary>
    public static float _currentSpeed = 25;
    private TrailRenderer[] _linesWheels;
    private ParticleSystem.EmissionModule _dustParticle;
    private Light[] _headlights;
    private static Transform[] wheels;
    private Vector3[] _wheelsOffsets;
    private bool _startedRover;
    private float _currentRotation;
    private int _controls;
    private Rigidbody _rb;
    private bool _tankEquiped;
    private bool _spaceshipEntry;

    private void Start()
    {
        // Reset here because static values persist when the scene is reloaded.
        wheelCount = 0;
        instance = this;
        _controls = 1;
        radius = GetComponentInChildren<SpriteRenderer>();
        radius.enabled = false;
        _headlights = transform.GetComponentsInChildren<Light>();
        wheels = new Transform[4];
        _dustParticle = transform.GetComponentInChildren<ParticleSystem>().emission;
        _wheelsOffsets = new Vector3[4];
        _rb = GetComponent<Rigidbody>();
        _dustParticle.rateOverTime = 0;
        _linesWheels = transform.GetComponentsInChildren<TrailRenderer>();
        // Assumes the first four children are the wheels and the trail renderers are found in
        // wheel order, at least four of them.
        for (int x = 0; x < 4; x++)
        {
            wheels[x] = transform.GetChild(x);
            _wheelsOffsets[x] = wheels[x].localPosition;
            _linesWheels[x].enabled = false;
        }

        for (int x = 0; x < _headlights.Length; x++)
        {
            _headlights[x].enabled = false;
        }
    }

    /// <summary>
    /// Reveals the wheel at the current count, so wheels appear in child order 0 to 3; requires
    /// wheelCount below 4.
    /// </summary>
    public static void AddWheel()
    {
        wheels[wheelCount].GetComponent<MeshRenderer>().enabled = true;
        wheels[wheelCount].GetChild(0).gameObject.SetActive(true);
        radius.enabled = false;
        wheelCount++;
    }

    public void StartRover(bool state)
    {
        for (int x = 0; x < _headlights.Length; x++)
        {
            _headlights[x].enabled = state;
        }

        // true means the player has just sat down, false means they are getting off.
        if (state) { PlayerControler.instance.StartCoroutine(PlayerControler.instance.RefreshProgress(0.5f,"Find fuel for spaceship", ""));
        }
        else
        {
            PlayerControler.instance.StartCoroutine(PlayerControler.instance.RefreshProgress(0.5f,"Enter the rover", ""));
        }
        _startedRover = state;
        _currentSpeed = 0;
        _dustParticle.rateOverTime = 0;
    }

    void Update()
    {
        if (_startedRover)
        {
            if (!CameraControler.enableControls)
            {
                if (_controls != 0)
                {
                    _controls = 0;
                }

            }
            else
            {
                if (_controls != 1)
                {
                    if (CameraControler.enableControls)
                    {
                        _controls = 1;
                    }
                }
            }
            // Steering eases toward ±20 degrees at 8 × deltaTime and is applied only to the front
            // two wheels.
            _currentRotation = Mathf.Lerp(_currentRotation,  Input.GetAxis("Horizontal") * 20, Time.deltaTime*8);
            wheels[0].localEulerAngles = new Vector3(0,  _currentRotation,0);
            wheels[1].localEulerAngles = new Vector3(0, _currentRotation,0);
            
            
            // Speed eases toward throttle × 40 at 3 × deltaTime, so full reverse input targets
            // -40.
            _currentSpeed = Mathf.Lerp(_currentSpeed, (Input.GetAxis("Vertical") * _maxSpeed), Time.deltaTime * _acceleration);
            
            // Forward is the rover's right axis with its y part dropped, so slopes do not push the
            // rover up or down.
            _rb.MovePosition(_rb.position + new Vector3(transform.right.x, 0, transform.right.z) * _currentSpeed * Time.deltaTime);
           
            // The turn rate scales with speed, so a stopped rover does not turn. For example,
            // speed 40, steering 20 and 60 fps give 40/60 × 20 / 12 ≈ 1.1 degrees per frame.
            transform.Rotate(0, ((_currentSpeed * Time.deltaTime) * _currentRotation) / 12, 0);
            // Horizontal velocity is zeroed so only MovePosition moves the rover sideways, while
            // gravity still acts on y.
            _rb.velocity = new Vector3(0, _rb.velocity.y, 0);
            
            // If anything lies within 10 units along the rover's up direction, pitch and roll are
            // reset and speed and steering drop to 0.
            if (Physics.Raycast(transform.position, transform.up, 10))
            {
                transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
                _currentRotation = 0;
                _currentSpeed = 0;
            }

            if (Input.GetAxis("Vertical") != 0)
            {
                _dustParticle.rateOverTime = 25;
            }
            else
            {
                _dustParticle.rateOverTime = 0;
            }
            // The trails switch on in the first driving frame and stay on.
            if (!_linesWheels[0].enabled)
            {
                for (int x = 0; x < _linesWheels.Length; x++)
                {
                    _linesWheels[x].enabled = true;
                }
            }
            
            PlayerControler.SetCameraToPlayer();
        }
        for (int x = 0; x < wheels.Length; x++)
        {
            if (Physics.Raycast(wheels[x].position, -wheels[x].up*3, out RaycastHit hit))
            {
                // Each wheel is placed wheelTreshold above the hit point. It is then put back at
                // its original local x and z, with local y clamped between -1.9 and -1.05 to limit
                // suspension travel.
                wheels[x].position = new Vector3(wheels[x].position.x, hit.point.y + wheelTreshold, wheels[x].position.z);
                wheels[x].localPosition = new Vector3(_wheelsOffsets[x].x, Mathf.Clamp(wheels[x].localPosition.y, -1.9f, -1.05f), _wheelsOffsets[x].z);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "FuelTank" && _startedRover && !_tankEquiped)
        {
            StartCoroutine(EquipTank(other.transform));
            // Set right away so the 1.5-second coroutine cannot be started twice by another
            // trigger entry.
            _tankEquiped = true;
        }

        if (other.gameObject.tag == "Spaceship" && _startedRover && _tankEquiped && !_spaceshipEntry)
        {
            // Set before starting the coroutine, which is what makes EquipTank take the scene-load
            // path.
            _spaceshipEntry = true;
            StartCoroutine(EquipTank(other.transform));
        }
    }

    IEnumerator EquipTank(Transform tankOnGround)
    {
        yield return new WaitForSeconds(0.5f);
        CameraControler.RoverAnimation();
        yield return new WaitForSeconds(1f);
        // Destroy is deferred to the end of the frame, so the tank's position can still be read
        // after the call below.
        _currentSpeed = 0;
        
        if (!_spaceshipEntry)
        {
            Destroy(tankOnGround.gameObject);
            _rb.position = new Vector3(tankOnGround.position.x, _rb.position.y, tankOnGround.position.z); 
            fuelTank.SetActive(true);
            PlayerControler.instance.StartCoroutine(PlayerControler.instance.RefreshProgress(0.5f,"Return to the spaceship", "Bring back the fuel tank safely."));
        }
        else
        {
            SceneManager.LoadScene(1);
        }
    }

}
