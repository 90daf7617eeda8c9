/*
 * Destroys its own GameObject killDelay seconds after Awake, using a coroutine wait.
 */
using System.Collections;
using UnityEngine;

[System.Obsolete]
public class Killer : MonoBehaviour
{
    public float killDelay = 1f;

    void Awake()
    {
        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(killDelay);
        Destroy(gameObject);
    }
}
