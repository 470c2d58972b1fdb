/*
 * Drives the on-foot character through a state machine held in a static field: waking up for 8.5
 * seconds, walking, turning to pick up an item, easing into the rover seat, driving, climbing off,
 * and dead. Static members such as instance, _transform, Death and SetCameraToPlayer let Meteor,
 * Rover and UISys reach the active player without references. Update acts only while
 * CameraControler.enableControls is true. It runs the branch for the current state, then moves the
 * camera rig to keep its starting offset. Boarding and pickup start from OnTriggerStay when E is
 * pressed, and objective text changes go through delayed RefreshProgress coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerControler : MonoBehaviour
{
    public float speed;
    public static PlayerControler instance;
    public Transform footParticle;
    public AudioSource music;
    /// <summary>
    /// Static so the music source survives scene reloads; Awake keeps the first copy and destroys
    /// any later one.
    /// </summary>
    private static AudioSource _music;
    public static Transform _transform;
    private float _currentSpeed;
    private Camera _camera;
    private static Transform _cameraTransform;
    private Animator _animator;
    /// <summary>
    /// Player-minus-camera-rig position captured once in Awake; SetCameraToPlayer reapplies it
    /// every frame.
    /// </summary>
    private static Vector3 _cameraOffset;
    private Vector3 _rotationTarget;
    private float _deltaRotation;
    private Rigidbody _rb;
    /// <summary>
    /// Emission of the child dust particle system. Its rate is set to 0 while standing still, 1
    /// while turning in place and 10 while walking.
    /// </summary>
    private ParticleSystem.EmissionModule _dustParticle;
    private WaitForSeconds _footprintWait;
    private bool _spawnFootprint;
    /// <summary>
    /// Static so the static Death method can change state without an instance.
    /// </summary>
    private static PlayerState _pState;
    private enum PlayerState { WakingUP, Dead, Driving, PickingUp, Sitting, Alive, GoingOff }
    private Vector3 _sittingTarget;
    private Vector3 _sittingRotation;
    private Vector3 _offTarget;
    private Vector3 _offRotation;
    /// <summary>
    /// The carried item; null while empty-handed, which gates both picking up another item and
    /// putting one down.
    /// </summary>
    private Transform _pickUpItem;
    /// <summary>
    /// Base walking speed, restored when the carried item is put down.
    /// </summary>
    private float _startSpeed;
    private Collider _collider;
    private Transform _ragdoll;
    private Transform _mainPlayer;
    /// <summary>
    /// _rotationX accumulates mouse X movement and is the yaw the player turns toward while Alive.
    /// </summary>
    private float _rotationX, _rotationZ;
    
    
    void Awake()
    {
        // On the first load the scene's music is kept across scene loads. On later loads, such as
        // after pressing R, the new duplicate source is destroyed so only one plays.
        if (_music == null) DontDestroyOnLoad(_music = music);
        else Destroy(music.gameObject);
        _transform = transform;
        instance = this;
        // Local position and Euler rotation, in rover space, that the player eases toward in the
        // Sitting state.
        _sittingTarget = new Vector3(-0.133f, -0.75f, -0.53f);
        _sittingRotation = new Vector3(-0.5f, 83.15f, -4.6f);
        _collider = gameObject.GetComponent<Collider>();
        _camera = Camera.main;
        _spawnFootprint = true;
        Cursor.lockState = CursorLockMode.Locked;
        _rb = GetComponent<Rigidbody>();
        _dustParticle = _transform.GetComponentInChildren<ParticleSystem>().emission;
        _dustParticle.rateOverTime = 0;
        // Overrides any inspector value; both speed fields start at 25.
        speed = _startSpeed= 25;
        // The camera's parent is the object moved each frame, so the offset below is measured
        // against that rig, not the camera itself.
        _cameraTransform = _camera.transform.parent;
        Cursor.visible = false;
        _currentSpeed = 0;
        _cameraOffset = _transform.position - _cameraTransform.position;
        _animator = GetComponentInChildren<Animator>();
        _pState = PlayerState.WakingUP;
        // Child 0 is the ragdoll shown on death and child 1 is the normal body hidden on death, so
        // the child order in the hierarchy matters.
        _ragdoll = transform.GetChild(0);
        _mainPlayer = transform.GetChild(1);
        // Until StartPlaying runs, the state stays WakingUP, which has no switch branch, so Update
        // only moves the camera.
        Invoke("StartPlaying", 8.5f);
    }

    void StartPlaying()
    {
        _pState = PlayerState.Alive;
        _currentSpeed = 0;
        _deltaRotation = 0;
        UISys.ObjectiveUI("Find lunar rover wheels", "", true);
        // The panel first appears with empty progress, and 2.3 seconds later it is refreshed with
        // the wheel count. The count string is built now, when the coroutine starts, not when it
        // fires.
        StartCoroutine(RefreshProgress(2.3f,"Find lunar rover wheels", $"{Rover.wheelCount}/4 wheels found"));
    }
    
    /// <summary>
    /// Only sets the state and shows the UI. The ragdoll swap happens in the Dead branch of the
    /// next Update, which also clears CameraControler.enableControls so later frames skip all
    /// player logic.
    /// </summary>
    public static void Death()
    {
        _pState = PlayerState.Dead;
        UISys.DeathScreen();
        Cursor.visible = true;

    }
    
    /// <summary>
    /// Called from this Update and from Rover.Update while driving, so the camera follows the
    /// player even while parented to the rover.
    /// </summary>
    public static void SetCameraToPlayer()
    {
        _cameraTransform.position = _transform.position - _cameraOffset;
    }
    
    void Update()
    {
        // With controls disabled nothing here runs, including Escape, R and camera following.
        if (CameraControler.enableControls)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
            else if (Input.GetKeyDown(KeyCode.R))
            {
                SceneManager.LoadScene(0);
            }

            switch (_pState)
            {
                case PlayerState.Alive:
                    _rotationX += Input.GetAxis("Mouse X");
                    _rotationTarget = new Vector3(0, _rotationX, 0);
                    // The rotation is rebuilt from the accumulated yaw and approached by Lerp at
                    // 10 × deltaTime per frame, which smooths mouse turning.
                    _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.Euler(_rotationTarget), 10*Time.deltaTime);
                    // Clamp01 keeps only forward input: holding back gives 0, so the player never
                    // walks backwards.
                    _currentSpeed = Mathf.Clamp01(Input.GetAxis("Vertical"));
                    _animator.SetFloat("Speed", _currentSpeed);
                    
                    // The item is moved 2 units in front of the player. PutDownItem decides half a
                    // second later whether it lands on the ground or is installed on the rover.
                    if (Input.GetKeyDown(KeyCode.E) && _pickUpItem != null)
                    {
                        _animator.SetBool("Holding", false);
                        _pickUpItem.position = _transform.position +_transform.forward*2;
                        StartCoroutine(PutDownItem(_pickUpItem.gameObject));
                        _pickUpItem = null;
                        speed = _startSpeed;
                        _animator.speed = 1f;

                    }
                    if (_currentSpeed == 0)
                    {
                        // Compares the absolute y components of the current and target
                        // quaternions, scaled by 10. Any nonzero result feeds the Rotate animation
                        // parameter and a dust rate of 1.
                        _deltaRotation = (Mathf.Abs(_transform.rotation.y) - Mathf.Abs(Quaternion.Euler(_rotationTarget).y)) * 10;
                        if (Mathf.Abs(_deltaRotation) > 0)
                        {
                            _dustParticle.rateOverTime = 1;
                            _animator.SetFloat("Rotate",_deltaRotation);
                        }
                        else
                        {
                            _dustParticle.rateOverTime = 0;
                        }
                    }
                    else
                    {
                        if (_animator.GetFloat("Rotate") != 0)
                        {
                            _animator.SetFloat("Rotate",0);
                        }
                        _dustParticle.rateOverTime = 10;
                        // FootprintFX clears the flag for 0.15 seconds, so walking spawns at most
                        // about one footprint per 0.15 s.
                        if (_spawnFootprint)
                        {
                            StartCoroutine(FootprintFX());
                        }

                    }

                    // Moves along the facing direction through the Rigidbody. For example, full
                    // input 1 × speed 25 gives 25 units per second, or 20 while carrying.
                    _rb.MovePosition(_transform.position + _transform.forward * (_currentSpeed * speed) * Time.deltaTime);
                    break;
                    
                    
                // Entered from OnTriggerStay after the player was parented to the rover, so the
                // targets here are in rover-local space.
                case PlayerState.Sitting:
                    _transform.localPosition = Vector3.MoveTowards(_transform.localPosition, _sittingTarget, Time.deltaTime*2);
                    _transform.localRotation = Quaternion.Lerp(_transform.localRotation, Quaternion.Euler(_sittingRotation),Time.deltaTime*3);
                    // Once the player is near enough to the seat position and rotation, control
                    // passes to the rover and the rover's objective text.
                    if (Vector3.Distance(_transform.localPosition,_sittingTarget) < 0.5f && (Quaternion.Angle(_transform.localRotation, Quaternion.Euler(_sittingRotation)) * Mathf.Rad2Deg < 3))
                    {
                        
                        _pState = PlayerState.Driving;
                        _dustParticle.rateOverTime = 0;
                        Rover.instance.StartRover(true);
                    }

                    break;
                    
                case PlayerState.Driving:
                    // Leaving is allowed only while the rover's absolute speed is below 3.
                    if (Input.GetKeyDown(KeyCode.E) && Mathf.Abs(Rover._currentSpeed) < 3)
                    {
                        _pState = PlayerState.GoingOff;
                        Rover.instance.StartRover(false);
                        _offRotation = new Vector3(0, _transform.eulerAngles.y + 90, 0);
                        // The exit point is 3 units to the player's right and 4 down in world
                        // space, fixed when E is pressed.
                        _offTarget = _transform.position + _transform.right *3 - _transform.up*4;
                    }
                    
                    break;
                    
                    
                case PlayerState.GoingOff:
                    // Unparenting repeats every frame of this state; SetParent(null) keeps the
                    // current world position.
                    _transform.SetParent(null);
                    _animator.SetBool("sitting", false);
                    _transform.position = Vector3.MoveTowards(_transform.position, _offTarget, Time.deltaTime*5);
                    _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.Euler(_offRotation), Time.deltaTime*3);
                    _animator.SetFloat("Speed",0);
                    _currentSpeed = 0;
                    if (Vector3.Distance(_transform.position,_offTarget) < 0.5f && (Quaternion.Angle(_transform.rotation, Quaternion.Euler(_offRotation)) * Mathf.Rad2Deg < 3))
                    {
                        _pState = PlayerState.Alive;
                        // The collider and physics disabled at boarding come back only once the
                        // climb-off is finished.
                        _collider.enabled = true;
                        _rb.isKinematic = false;
                    }
                    break;
                
                    
                case PlayerState.PickingUp:
                    // Atan2(dx, dz) gives the yaw in degrees that faces the item. For example, an
                    // item 1 unit along +x and 0 along z gives 90.
                    float targetAngle = Mathf.Atan2(_pickUpItem.position.x - _transform.position.x, _pickUpItem.position.z - _transform.position.z) * Mathf.Rad2Deg;
                    _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.Euler(new Vector3(0, targetAngle, 0)), Time.deltaTime*3);
                    // Within 15 degrees the item becomes a hidden child of the player and the
                    // animation slows to 80%. The rover's radius sprite is shown until AddWheel
                    // hides it.
                    if (Quaternion.Angle(_transform.rotation, Quaternion.Euler(0,targetAngle,0)) < 15)
                    {
                        _pickUpItem.SetParent(_transform,true);
                        _animator.speed = 0.8f;
                        // Scales the current speed, so 25 becomes 20 while carrying.
                        speed *= 0.8f;
                        _pickUpItem.gameObject.SetActive(false);
                        _pState = PlayerState.Alive;
                        Rover.radius.enabled = true;
                    }
                    break;
                    
                // In practice runs once, since clearing enableControls stops further Update logic.
                case PlayerState.Dead:
                    CameraControler.enableControls = false;
                    _mainPlayer.gameObject.SetActive(false);
                    _ragdoll.gameObject.SetActive(true);
                    break;
            }
            
            // Runs for every state, including WakingUP and Dead.
            SetCameraToPlayer();
        }
    }

    private Vector2 WorldToScreenPos()
    {
        // The Vector3 from WorldToScreenPoint converts implicitly, dropping the depth component.
        return _camera.WorldToScreenPoint(_transform.position);
    }
    

    IEnumerator FootprintFX()
    {
        _spawnFootprint = false;
        Transform footprint = Instantiate(footParticle.gameObject).transform;
        // Placed 0.42 units up and 2 ahead of the player, laid flat by the 90 degree x rotation
        // and yawed from the current rotation target.
        footprint.position = this.transform.position + new Vector3(0, 0.42f, 0) + this.transform.forward * 2;
        footprint.eulerAngles = new Vector3(90, 0, -_rotationTarget.y - 90);
        yield return new WaitForSeconds(0.15f);
        _spawnFootprint = true;
    }

    IEnumerator PutDownItem(GameObject item)
    {
        // The item stays parented to the player during this wait, so it moves with them until it
        // is detached below.
        yield return new WaitForSeconds(0.5f);

        // Farther than 13 units from the rover, the item reappears where it was dropped. Otherwise
        // it is destroyed and counted as the next rover wheel, and the objective changes to
        // boarding once 4 are counted.
        if (Vector3.Distance(_transform.position, Rover.instance.transform.position) > 13)
        {
            item.transform.SetParent(null,true);
            item.SetActive(true);
        }
        else
        {
            item.transform.SetParent(null,true);
            Destroy(item);
            Rover.AddWheel();
            if (Rover.wheelCount == 4)
            {
                StartCoroutine(RefreshProgress(0.5f,"Enter the lunar rover", ""));
            }
            else
            {
                StartCoroutine(RefreshProgress(0.5f,"Find lunar rover wheels",$"{Rover.wheelCount}/4 wheels found"));
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (Input.GetKeyDown(KeyCode.E))
        { //Rover driving
            // Boarding needs all 4 wheels and the Alive state. The player's collider and physics
            // are turned off and the player is parented to the rover, keeping world position,
            // before Sitting eases them into the seat.
            if (other.gameObject.tag == "Rover" && _pState == PlayerState.Alive && Rover.wheelCount == 4)
            {
                _pState = PlayerState.Sitting;
                _animator.SetBool("sitting",true);
                _collider.enabled = false;
                _rb.isKinematic = true;
                transform.SetParent(other.transform,true);
                MeteorRain.StartRaining();
            }
            
            // Only one item can be carried at a time. Both boarding and pickup also start the
            // meteor rain.
            if (other.gameObject.tag == "Pickup" && _pickUpItem == null)
            { //Pick up
                _pState = PlayerState.PickingUp;
                StartCoroutine(RefreshProgress(0.5f,"Bring the wheel back to rover", "Install the wheel"));
                _pickUpItem = other.transform;
                _animator.SetBool("Holding", true);
                MeteorRain.StartRaining();
            }
        }
    }

    /// <summary>
    /// Public so Rover can run it on the player. It waits, then refreshes the already visible
    /// objective panel rather than making it appear.
    /// </summary>
    public IEnumerator RefreshProgress(float time, string mainObjective, string progress)
    {
        yield return new WaitForSeconds(time);
        UISys.ObjectiveUI(mainObjective, progress, false);
    }

    /// <summary>
    /// Used by Meteor so the wait keeps running after the Meteor script destroys itself.
    /// </summary>
    public IEnumerator DestroyAfterTime(float time, GameObject gObject)
    {
        yield return new WaitForSeconds(time);
        Destroy(gObject);
    }
}
