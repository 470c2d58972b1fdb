/*
 * Spawns a delayed burst of meteor prefabs around the player. A static count of meteors not yet
 * spawned lets StartRaining begin a new burst only when two or fewer remain.
 */
using System.Collections;
using UnityEngine;

public class MeteorRain : MonoBehaviour
{
    public GameObject[] meteor;

    private static MeteorRain instance;
    private static int _meteorsLeft;
    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        _meteorsLeft = 0;
    }

    public static void StartRaining()
    {
        if (_meteorsLeft <= 2)
        {
            _meteorsLeft = Random.Range(10, 25);
            for (int x = 0; x < _meteorsLeft; x++)
            {
                // The integer overload gives each meteor a whole-second delay from 10 to 24.
                instance.StartCoroutine(instance.CreateMeteor(Random.Range(10, 25)));
            }
        }
        
    }

    IEnumerator CreateMeteor(float time)
    {
        yield return new WaitForSeconds(time);
        
        GameObject go = Instantiate(meteor[Random.Range(0, meteor.Length)]);
        go.transform.localScale = Random.Range(150f, 295f) * Vector3.one;
        // Integer offsets give -80 to 79 units on each horizontal axis, 50 units above the player.
        go.transform.position = PlayerControler._transform.position + new Vector3(Random.Range(-80, 80), 50, Random.Range(-80, 80));
        _meteorsLeft--;

    }
}
