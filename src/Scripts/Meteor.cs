/*
 * Moves a falling object steeply downward each frame, with a small random sideways drift and a
 * random spin, until a downward raycast on the chosen layers finds ground closer than 1.5 units.
 * On impact it spawns a sound object and an explosion, stops spinning, and removes its own script
 * and Rigidbody so the rock stays behind. It kills the player if the impact is within 9 units of
 * them.
 */
using UnityEngine;

public class Meteor: MonoBehaviour
{
    private RaycastHit hit;
    public LayerMask lm;
    private Collider _collider;
    private bool _move;
    private Rigidbody _rb;
    public GameObject explosion;
    private Vector3 direction;
    public GameObject sound;

    void Start()
    {
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
        _rb.angularVelocity = Random.Range(-25, 25) * Vector3.one;
        // The y component of -1 dominates, so with x and z at most 0.2 the path stays close to
        // vertical; at 70 units per second it covers about 1.2 units per frame at 60 fps.
        direction = new Vector3(Random.Range(-0.2f, 0.2f), -1, Random.Range(-0.2f, 0.2f));
        _move = true;
    }

    private void Update()
    {
        if (_move)
        {
            transform.position += Time.deltaTime * 70 * direction;
            if (Physics.Raycast(transform.position, -Vector3.up, out hit, 3, lm) && hit.distance < 1.5f)
            {
                GameObject soundGO = Instantiate(sound);
                soundGO.transform.position = transform.position;
                // The removal coroutine runs on the player because this script is destroyed below
                // and its own coroutines would stop with it.
                PlayerControler.instance.StartCoroutine(PlayerControler.instance.DestroyAfterTime(1.4f, soundGO));

                _move = false;
                _rb.angularVelocity = Vector3.zero;

                GameObject go = Instantiate(explosion);
                go.transform.position = transform.position + Vector3.up*2;
                // Destroy takes effect at the end of the frame, so the rest of this block still
                // runs.
                Destroy(this);
                Destroy(GetComponent<Rigidbody>());
                _collider.enabled = true;
                
                if (Vector3.Distance(transform.position, PlayerControler._transform.position) < 9)
                {
                    PlayerControler.Death();
                }
            }
        }
    }
}
