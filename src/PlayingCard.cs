/*
 * Shows a playing card: Initialize stores a value and suit, puts the suit sprite on every suit
 * image and the value on every text slot, and Flip toggles the cardBack object.
 */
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

    public void Initialize(string value, int suit)
    {
        values.value = value;
        values.suit = suit;

        for (int i = 0; i < cardSuitImgs.Length; i++)
        {
            // suit is used directly as an index into suits, so it must lie between 0 and
            // suits.Length - 1.
            cardSuitImgs[i].sprite = suits[values.suit];
        }
        for (int i = 0; i < cardValueText.Length; i++)
        {
            cardValueText[i].text = values.value;
            // Suits 1 and 3 are drawn red, the others black, so a reused card takes its new suit's color.
            if (values.suit == 1 || values.suit == 3)
            {
                cardValueText[i].color = red;
            }
            else
            {
                cardValueText[i].color = Color.black;
            }
        }
    }

    public void Flip()
    {
        cardBack.SetActive(!cardBack.activeSelf);
    }
}
