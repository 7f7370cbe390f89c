/*
 * Shows a name label and arrow at the screen edge for one enemy. The label shows only while that
 * enemy is moving, alive and outside the camera view, and only during the "game" state. SetEnemy
 * must be called first; until then Update keeps the pointer hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnemyPointer : MonoBehaviour
{
    [SerializeField]
	private TextMeshProUGUI name;
	[SerializeField]
	private Image arrow;
	[SerializeField]
	private int bottomSpace;
	[SerializeField]
	private int extraBottomSpaceForIPhone;
	
	private Enemy enemy;

	private void Start()
	{
        name.gameObject.SetActive(false);
        arrow.gameObject.SetActive(false);
	}

	public void SetEnemy(Enemy e)
	{
		enemy = e;
		name.text = enemy.CharacterName;
		name.color = enemy.MainColor;
		arrow.color = enemy.MainColor;
	}

	private void Update()
	{
		var show = enemy != null && enemy.IsMoving && enemy.IsAlive() && !enemy.IsVisible() && Singleton.Get<Game>().CurrentState == "game";
		if (show)
		{
			var size = Singleton.Get<GameUI>().GetCanvasSize();
			var pos = Camera.main.WorldToViewportPoint(enemy.transform.position);
			float x, y;
			// In front of the camera the viewport point is clamped to the screen. Behind it, only
			// negative coordinates are mirrored into the 0..1 range and the rest fall to 0.
			if (pos.z >= 0f)
			{
				x = Mathf.Clamp(pos.x, 0f, 1f);
				y = Mathf.Clamp(pos.y, 0f, 1f);
			}
			else
			{
				x = pos.x < 0 ? -pos.x : 0;
				y = pos.y < 0 ? -pos.y : 0;
				x = Mathf.Clamp(x, 0f, 1f);
				y = Mathf.Clamp(y, 0f, 1f);
			}
			// The height is held at least bottomSpace canvas units above the bottom edge.
			transform.localPosition = new Vector3(x * size.x, Mathf.Clamp(y * size.y, bottomSpace, size.y), 0f);
			
			var characterPos = enemy.transform.position;
			var player = Singleton.Get<Game>().Player;
			var q = Quaternion.LookRotation(characterPos - player.gameObject.transform.position, player.gameObject.transform.up);
			// Moves the yaw from the player toward the enemy onto the z axis, so the arrow spins
			// in the screen plane.
			q.z = -q.y;
			q.x = 0;
			q.y = 0;
			transform.rotation = Quaternion.Slerp(transform.rotation, q.normalized, Time.deltaTime * 10f);
		}
		name.gameObject.SetActive(show);
		arrow.gameObject.SetActive(show);
	}
}
