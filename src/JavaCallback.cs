using UnityEngine;

public class JavaCallback : MonoBehaviour
{
    void Start()
    {
        // Logs once when this component starts, leaving a visible marker in the log.
        Debug.Log("Unity callback from Java");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
