using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills one leaderboard row for a character. It sets the row's preferred layout size and writes
/// either the level and name (battle mode) or rank, score and name. The local player's row gets the
/// player background tinted in their colour, and other rows get the enemy background with text in
/// their colour.
/// </summary>
public class LeaderboardEntryUI : MonoBehaviour
{
    [SerializeField]
    private Image bg = null;
    [SerializeField]
    private Sprite enemyBGSprite = null;
    [SerializeField]
    private Sprite playerBGSprite = null;
    [SerializeField]
    private TextMeshProUGUI playerInfo = null;

    public void Initialise(CharacterController character, int position, int width, int height)
    {
        var layoutElement = gameObject.GetComponent<LayoutElement>();
        layoutElement.preferredWidth = width;
        layoutElement.preferredHeight = height;

        if (Singleton.Get<Game>().GameModeSelected == EGameMode.BATTLE)
        {
            playerInfo.text = string.Format("Level {0} - {1}", character.CurrentLevel, character.CharacterName);
        }
        else
        {
            playerInfo.text = string.Format("{0} - {1} pts {2}", position, character.Score, character.CharacterName);
        }

        if (character == Singleton.Get<Game>().Player)
        {
            bg.sprite = playerBGSprite;
            bg.color = character.MainColor;
        }
        else
        {
            bg.sprite = enemyBGSprite;
            playerInfo.color = character.MainColor;
        }
    }
}
