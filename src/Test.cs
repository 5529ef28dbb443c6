using UnityEngine;

public class Test : MonoBehaviour
{

    public GameObject[] pers;

    // Use this for initialization
    void Start()
    {
        // pers needs at least 10 entries. Two rows of five, so i=7 lands at (-1, 0, 3).
        for (int i = 0; i < 10; i++)
        {

            GameObject per = Instantiate(pers[i]);
            per.transform.position = new Vector3(-5 + (i % 5) * 2, 0, (i / 5) * 3);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
