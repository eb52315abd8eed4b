using UnityEngine;
using UnityEngine.UI;
using LifeSim;

public class PlayingCard : MonoBehaviour
{
    public Sprite[] suits;
    public Color red;
    public PlayingCardValues values;
    public Text[] cardValueText;
    public Image[] cardSuitImgs;
    public GameObject cardBack;

    public void Initialize(string val, int sui)
    {
        values.value = val;
        values.suit = sui;

        for (int i = 0; i < cardSuitImgs.Length; i++)
        {
            // suit indexes the suits array directly, so it must be 0 to suits.Length - 1.
            cardSuitImgs[i].sprite = suits[values.suit];
        }
        for (int i = 0; i < cardValueText.Length; i++)
        {
            cardValueText[i].text = values.value;
            // Suits 1 and 3 are drawn red; others keep the text's existing color, which is never
            // reset when a card is reused.
            if (values.suit == 1 || values.suit == 3)
            {
                cardValueText[i].color = red;
            }
        }
    }

    public void Flip()
    {
        // Toggles rather than sets, so two calls return the card to its starting face.
        cardBack.SetActive(!cardBack.activeSelf);
    }
}
