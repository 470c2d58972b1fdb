/*
 * Drives the HUD. In every scene except build index 1 it builds one marker per object tagged
 * Pickup, showing its number and distance. It keeps static references to the objective panel and
 * death screen so other scripts can call ObjectiveUI and DeathScreen. Each frame a marker follows
 * its pickup while the pickup has no parent and is within 350 units, clamped inside a screen
 * margin. Once the pickup is carried or destroyed, its marker hides. In scene 1 it only unlocks
 * and shows the cursor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class UISys : MonoBehaviour
{
    private struct BubbleUIObject
    {
        public Transform target;
        public Transform uiObject;
        public TextMeshProUGUI index, distance;
    }

    /// <summary>
    /// Fraction of width and height kept as margin. For example, at 1920 wide, markers stay between
    /// x 211.2 and 1708.8.
    /// </summary>
    private const float VIEWPORT_SIZE = 0.11f;
    private static Vector2 screenPosXboundaries, screenPosYboundaries;
    private static Animator _objectiveUIAnimator;
    private static TextMeshProUGUI _objectiveText;
    private static Animator _deathScreen;
    private static TextMeshProUGUI _objectiveProgress;
    private GameObject[] _pickups;
    public GameObject bubbleUI;
    private BubbleUIObject[] _bubbleUI;
    private Camera _cam;

    private void Start()
    {
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            
            // The pickup list is fixed here; markers are numbered from 1 in the order this search
            // returns.
            _pickups = GameObject.FindGameObjectsWithTag("Pickup");
            _cam = Camera.main;
            _bubbleUI = new BubbleUIObject[_pickups.Length];
            for (int x = 0; x < _pickups.Length; x++)
            {
                Transform go = Instantiate(bubbleUI, transform).transform;
                _bubbleUI[x].target = _pickups[x].transform;
                _bubbleUI[x].uiObject = go;
                _bubbleUI[x].index = go.GetChild(0).GetComponent<TextMeshProUGUI>();
                _bubbleUI[x].distance = go.GetChild(1).GetComponent<TextMeshProUGUI>();
                _bubbleUI[x].index.text = (x + 1).ToString();
                // Relies on PlayerControler.Awake having already set the static player transform.
                _bubbleUI[x].distance.text = (int)Vector3.Distance(_bubbleUI[x].target.position, PlayerControler._transform.position) + "m";
            }

            _objectiveUIAnimator = transform.GetChild(0).GetComponent<Animator>();
            _objectiveText = _objectiveUIAnimator.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            // The progress text is the last child of the objective text object.
            _objectiveProgress = _objectiveText.transform.GetChild(_objectiveText.transform.childCount - 1)
                .GetComponent<TextMeshProUGUI>();
            // Hidden until the first ObjectiveUI call with appear set to true.
            _objectiveUIAnimator.gameObject.SetActive(false);
            _deathScreen = transform.GetChild(1).GetComponent<Animator>();

            screenPosXboundaries = new Vector2(VIEWPORT_SIZE * Screen.width, Screen.width - VIEWPORT_SIZE * Screen.width);
            screenPosYboundaries = new Vector2(VIEWPORT_SIZE * Screen.height, Screen.height - VIEWPORT_SIZE * Screen.height);
            
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public static void DeathScreen()
    {
        _deathScreen.gameObject.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void Restart()
    {
        SceneManager.LoadScene(0);
    }
    
    

    /// <summary>
    /// With appear true the panel is activated and plays Appear; otherwise it plays Refresh on the
    /// panel already shown. Either way the text changes immediately.
    /// </summary>
    public static void ObjectiveUI(string objective, string progress, bool appear)
    {
        if (appear)
        {
            _objectiveUIAnimator.gameObject.SetActive(true);
            _objectiveUIAnimator.SetTrigger("Appear");
        }
        else
        {
            _objectiveUIAnimator.SetTrigger("Refresh");
        }

        _objectiveText.text = "○ " + objective;
        _objectiveProgress.text = progress;
    }
    

    private void Update()
    {
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            for (int x = 0; x < _bubbleUI.Length; x++)
            {
                // A destroyed pickup compares equal to null, and one being carried has a parent;
                // either case hides the marker.
                if (_bubbleUI[x].target != null && _bubbleUI[x].target.parent == null)
                {
                    if (Vector3.Distance(_bubbleUI[x].target.position, PlayerControler._transform.position) < 350)
                    {
                        _bubbleUI[x].uiObject.gameObject.SetActive(true);
                        _bubbleUI[x].uiObject.position = WorldToScreen(_bubbleUI[x].target.position + _bubbleUI[x].target.up*10);
                        _bubbleUI[x].distance.text = (int)Vector3.Distance(_bubbleUI[x].target.position, PlayerControler._transform.position) + "m";
                    }
                    else
                    {
                        _bubbleUI[x].uiObject.gameObject.SetActive(false);
                
                    }
                }
                else if (_bubbleUI[x].uiObject.gameObject.activeInHierarchy)
                {
                    _bubbleUI[x].uiObject.gameObject.SetActive(false);
                }
            }
        }
        

    }

    private Vector2 WorldToScreen(Vector3 target)
    {
        // Adds 8 units of height on top of the 10 along target.up already added by Update.
        Vector2 screenPos = _cam.WorldToScreenPoint(new Vector3(target.x, target.y + 8, target.z));
        screenPos = new Vector2(Mathf.Clamp(screenPos.x, screenPosXboundaries.x, screenPosXboundaries.y),Mathf.Clamp(screenPos.y, screenPosYboundaries.x, screenPosYboundaries.y));

        return screenPos;
    }
}
