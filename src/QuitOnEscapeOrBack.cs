using UnityEngine;

public class QuitOnEscapeOrBack : MonoBehaviour
{
    // Update is called once per frame
    void Update ()
    {
        // Android's Back button also arrives as Escape. Quit has no effect in the editor.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
