using UnityEngine;
using UnityEngine.UI;

public class UpdateEnemiesKilledText : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Read once at start, so later kills are not reflected; an object tagged "Stats" must
        // exist.
        GetComponent<Text>().text = "Enemies Killed: " + GameObject.FindGameObjectWithTag("Stats").GetComponent<StatsController>().NumEnemiesKilled.ToString();
    }

}
