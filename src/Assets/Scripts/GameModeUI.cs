/*
 * Fills one game-mode card's texts and colours from GameUI arrays indexed by the mode, and wires
 * its button to select that mode.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameModeUI : MonoBehaviour
{
    [SerializeField]
    private Image bg;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    public Button button;

    private EGameMode gameMode;

    public EGameMode GameMode {
        get => gameMode;
        set {
            gameMode = value;
            // The mode's integer value indexes all three arrays, so it must be within each one's
            // length.
            title.text = Singleton.Get<GameUI>().gameModeTitles[(int)gameMode];
            description.text = Singleton.Get<GameUI>().gameModeDescriptions[(int)gameMode];
            Color color = Singleton.Get<GameUI>().gameModeColors[(int)gameMode];
            bg.color = color;
            title.color = color;
            description.color = color;
            // The lambda reads the field when clicked, so it uses the latest assigned mode.
            button.onClick.AddListener(() => {
                Singleton.Get<Game>().SetGameMode(gameMode);
                Singleton.Get<GameUI>().OnGameModeSelected();
            });
        }
    }
}
