/*
 * Shows a number above an object and keeps the label turned toward the main camera each frame.
 */
using TMPro;
using UnityEngine;

public class LevelUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI level = null;

    public void SetLevel(int l)
    {
        level.text = l.ToString();
    }

    private void Update()
    {
        // Keeping only the height difference and taking it from the camera's position gives a
        // target at the camera's x and z but at the label's own height, so the label turns only
        // about the vertical axis. The 180-degree turn then shows the text's front to the camera.
        Vector3 lookAtDirection = Camera.main.transform.position - transform.position;
        lookAtDirection.x = lookAtDirection.z = 0f;
        transform.LookAt(Camera.main.transform.position - lookAtDirection);
        transform.Rotate(0, 180f, 0);
    }
}
