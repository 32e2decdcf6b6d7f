/*
 * Sends this object's navigation agent to random points on the ground plane, choosing a new target
 * every two to six seconds.
 */
using System.Collections;
using UnityEngine;

public class TestAgent : MonoBehaviour
{
    /// <summary>
    /// Returning IEnumerator makes Unity run Start as a coroutine, so the loop can pause.
    /// </summary>
    IEnumerator Start()
    {

        if(GetComponent<Animator>())
        {
            GetComponent<Animator>().SetFloat("Velocity", 1.5f);
        }

        while (enabled)
        {

            GetComponent<NavMeshAgent>().SetDestination(
                new Vector3(Random.Range(-10f, 10f), 0f, Random.Range(-10f, 10f)));

            yield return new WaitForSeconds(Random.Range(2f, 6f));
        }

    }
}
