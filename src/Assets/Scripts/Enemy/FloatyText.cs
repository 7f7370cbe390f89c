/*
 * Fades and drifts a TextMeshPro label over fadeTime, then destroys it. Offset and translation are
 * multiplied by the parent canvas's y scale so they scale with the canvas.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloatyText : MonoBehaviour
{
	[SerializeField]
	private float fadeTime;
	[SerializeField]
	private Vector3 translation;
	[SerializeField]
	private Vector3 offset;

	private void Start()
	{
		transform.position += offset * GetComponentInParent<Canvas>().GetComponent<RectTransform>().localScale.y;
		var l0 = transform.position;
		var c = GetComponent<TextMeshProUGUI>().color;
		new Tween(0f, 1f, fadeTime).Linear().OnUpdate((float f) =>
		{
			// At f = 0 the label has its original alpha and start position; at f = 1 it has zero
			// alpha and is moved by the full translation.
			GetComponent<TextMeshProUGUI>().color = new Color(c.r, c.g, c.b, (1f - f) * c.a);
			GetComponent<TextMeshProUGUI>().transform.position = l0 + translation * GetComponentInParent<Canvas>().GetComponent<RectTransform>().localScale.y * f;
		}).OnFinished(() => { Destroy(gameObject); }).Start(this);
	}
}
