/*
 * Removes a collectible when a character picks it. OnPicked first picks every PickUp under the
 * listed child containers, recursively, then hides this object, turns off its colliders and has a
 * Future destroy it after a delay. The delay is 0.1 s, or the flower particle duration when the
 * player picks it and a particle system exists. The player also gets a light haptic impact for
 * items above level 1 when haptics are on.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickUp : MonoBehaviour
{
    [SerializeField]
    public int level;

    [SerializeField]
    private List<GameObject> childrenContainers = null;

    public void OnPicked(CharacterController character)
    {
        PickAllChildren(character);

        float delay = 0.1f;

        // The first ParticleSystem found on this object or its children.
        ParticleSystem flowerParticles = gameObject.GetComponentInChildren<ParticleSystem>();

        if (flowerParticles && character == Singleton.Get<Game>().Player)
        {
            delay = flowerParticles.main.duration;
            flowerParticles.Play();
        }

        gameObject.GetComponent<Renderer>().enabled = false;
        // Turning off every collider, children included, hides the object from Physics.OverlapBox
        // until the delayed Destroy runs.
        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            col.enabled = false;
        }

        new Future(this, delay, () =>
        {
            Destroy(gameObject);
        });

        if (character == Singleton.Get<Game>().Player && Singleton.Get<Game>().HapticFeedbackOn)
        {
            if (level > 1)
            {
                UINotificationFeedback.Impact(UINotificationFeedback.ImpactType.Light);
            }
        }
    }

    private void PickAllChildren(CharacterController character)
    {
        if (childrenContainers != null && childrenContainers.Count > 0)
        {
            foreach (GameObject container in childrenContainers)
            {
                // GetComponentsInChildren also returns a PickUp on the container itself, so such a
                // container is picked too.
                PickUp[] children = container.GetComponentsInChildren<PickUp>();
                foreach (PickUp child in children)
                {
                    child.OnPicked(character);
                }
            }
        }
    }
}
