/*
 * Keeps the camera at an offset from a followed object and eases that offset toward a target that
 * moves back along the view direction on each level up. Update blends the offset and makes
 * renderers between camera and object transparent; LateUpdate then places the camera.
 * SetCurrentOffset sets both offsets from the camera's world position.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    [SerializeField]
    private float amountToZoomOutPerLevel;

    private GameObject objectToFollow = null;
    private Vector3 offset = Vector3.zero;
    private Vector3 newOffset = Vector3.zero;

    private void Update() {
        // Each frame closes a deltaTime fraction of the remaining gap, so at 60 fps about 1.7% per
        // frame, slowing as it nears.
        offset = Vector3.Lerp(offset, newOffset, Time.deltaTime);
        if(objectToFollow != null) {
            float distance = Vector3.Distance(transform.position, objectToFollow.transform.position);
            // Bit mask selecting only layer 11.
            LayerMask layerMask = 1 << 11;
            RaycastHit[] raycastHits = Physics.RaycastAll(transform.position, objectToFollow.transform.position - transform.position, distance, layerMask);
            foreach(RaycastHit raycastHit in raycastHits) {
                if(raycastHit.collider.GetComponent<Renderer>() != null) {
                    // Skips colliders holding a CharacterController on themselves or their
                    // children.
                    if(raycastHit.collider.GetComponentInChildren<CharacterController>() == null) {
                        AutoTransparency autoTransparency = raycastHit.collider.GetComponent<AutoTransparency>();
                        // The component is added on first hit and reused afterwards.
                        if(autoTransparency == null)
                            autoTransparency = raycastHit.collider.gameObject.AddComponent<AutoTransparency>();
                        autoTransparency.SetTransparent();
                    }
                }
            }
        }
    }

    private void LateUpdate() {
        if(objectToFollow != null) {
            // Runs in LateUpdate, after the object has moved this frame.
            transform.position = objectToFollow.transform.position + offset;
        }
    }

    public void SetCurrentOffset() {
        // The world position is taken as the offset, matching the view only when the object later
        // sits at the origin.
        offset = transform.position;
        newOffset = offset;
    }

    public void SetInitialPosition(Vector3 position) {
        transform.position = position + offset;
    }

    public void StartFollowingObject(GameObject obj) {
        objectToFollow = obj;
        float distance = Vector3.Distance(transform.position, obj.transform.position);
        Camera camera = GetComponent<Camera>();
        // Layer 15 culls beyond ten times the starting distance; zero entries keep the far clip
        // plane.
        camera.layerCullDistances = new float[32] { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, distance * 10f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f };
        camera.layerCullSpherical = true;
    }

    public void StopFollowingObject() {
        objectToFollow = null;
    }

    public void OnPlayerLevelUp() {
        // With an amount of 2, three level ups move the target 6 units back.
        newOffset -= transform.forward * amountToZoomOutPerLevel;
    }
}
