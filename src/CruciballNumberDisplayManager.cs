/*
 * Shows a level number either as two sprite digits or, with SpriteDigits off, as text on this
 * object's TextMeshPro component.
 */
using UnityEngine;
using UnityEngine.UI;

public class CruciballNumberDisplayManager : MonoBehaviour
{
    public GameObject DigitOne;
    public GameObject DigitTwo;
    public bool SpriteDigits = true;

    public Sprite[] NumberSprites;
    private Image DigitImageOne;
    private Image DigitImageTwo;

    private TMPro.TextMeshProUGUI _levelText;

    void OnEnable()
    {
        DigitImageOne = DigitOne.GetComponent<Image>();
        DigitImageTwo = DigitTwo.GetComponent<Image>();

        if (!SpriteDigits)
        {
            DigitOne.SetActive(false);
            DigitTwo.SetActive(false);
        }
    }

    public void UpdateDisplay(int level)
    {
        if (SpriteDigits)
        {
            // Only the tens and ones digits are used: 7 shows one sprite with the tens hidden, 123
            // shows 2 and 3. NumberSprites must cover indices 0 to 9.
            int digitOneNum = (level / 10) % 10;
            int digitTwoNum = level % 10;
            DigitOne.SetActive(digitOneNum > 0);

            // Fetched again here in case UpdateDisplay runs before OnEnable.
            if (DigitImageOne == null)
            {
                DigitImageOne = DigitOne.GetComponent<Image>();
            }
            if (DigitImageTwo == null)
            {
                DigitImageTwo = DigitTwo.GetComponent<Image>();
            }
            
            DigitImageOne.sprite = NumberSprites[digitOneNum];
            DigitImageTwo.sprite = NumberSprites[digitTwoNum];
        }
        else
        {
            _levelText = GetComponent<TMPro.TextMeshProUGUI>();
            _levelText.enabled = true;
            _levelText.gameObject.SetActive(true);
            _levelText.text = level.ToString();
        }
    }
}
