using UnityEngine;

// Swings its object's scale between its own scale and MaxScale times it; Remove() eases back and then removes the component.
public class UIPulse : MonoBehaviour
{
    public float MaxScale { get; set; }
    public float FadeOutTime { get; set; }

    private Vector3 originalScale;
    private float elapsed;
    private bool removing;

    private void Awake()
    {
        originalScale = transform.localScale;
    }

    private void Update()
    {
        if (removing)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float f = (Mathf.Sin(elapsed * 2f * Mathf.PI) + 1f) / 2f;
        transform.localScale = originalScale * Mathf.Lerp(1f, MaxScale, f);
    }

    public void Remove()
    {
        removing = true;
        float scale = transform.localScale.x / originalScale.x;
        new Tween(scale, 1f, FadeOutTime)
            .Linear()
            .OnUpdate((float f) => { transform.localScale = originalScale * f; })
            .OnFinished(() => { Destroy(this); })
            .Start(this);
    }
}
