/*
 * Spawns an effect prefab on start and, one second later, stops its legacy ParticleEmitter from
 * emitting new particles.
 */
using UnityEngine;
using System.Collections;

public class testEffect : MonoBehaviour {
    public GameObject effectobjprefab;
    GameObject effectobj;

    void Start()
    {
        effectobj = Instantiate(effectobjprefab);
        StartCoroutine(shutoff());
    }

    IEnumerator shutoff()
    {
        yield return new WaitForSeconds(1);
        effectobj.GetComponent<ParticleEmitter>().emit = false;
    }

    void Update()
    {
    }
}
