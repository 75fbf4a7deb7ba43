/*
 * Draws a card object from an integer card value: -2 hides the card, -1 shows its back, and zero
 * or more picks a face by index into cards or cardTexs. SetCard routes to texture or sprite
 * handling according to style, and any other style value is handled as texture. The static
 * accessors rely on Singleton being set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pokdeng
{
    public class CardReference : MonoBehaviour
    {
        public static CardReference Singleton;
        public enum Style
        {
            texture, sprite,
        }

        public Style style;

        public Sprite[] cards;
        public Sprite backCard;

        public Texture2D[] cardTexs;

        public static Sprite[] Cards { get { return Singleton.cards; } }
        public static Sprite BackCard { get { return Singleton.backCard; } }

        public static void SetCard(GameObject card, int card_value)
        {
            switch (Singleton.style)
            {
                case Style.texture:
                    DoTex(card, card_value);
                    break;
                case Style.sprite:
                    DoSprite(card, card_value);
                    break;
                default:
                    DoTex(card, card_value);
                    break;
            }
        }

        public static void SetTexture(GameObject card, int card_value)
        {
            // Values below zero leave the material texture unchanged.
            if(card_value > -1)
            {
                SkinnedMeshRenderer skin = card.GetComponentInChildren<SkinnedMeshRenderer>();
                skin.materials[0].mainTexture = Singleton.cardTexs[card_value];
            }
        }

        /// <summary>
        /// With an enabled Animator, the side shown is chosen through the Blend parameter: 0 for
        /// the back and 1 for the face. Otherwise the child is turned directly, 90 degrees about X
        /// for the back and -90 for the face. A value of -2 deactivates the card and leaves its
        /// pose alone.
        /// </summary>
        public static void SetView(GameObject card, int view)
        {
            Animator anim = card.GetComponentInChildren<Animator>(true);
            card.gameObject.SetActive(view != -2);
            if(view == -1)
            {
                if (anim.enabled)
                {
                    anim.SetFloat("Blend", 0);
                }
                else
                {
                    anim.transform.rotation = Quaternion.Euler(90, 180, 0);
                }
            }
            else if(view >= 0)
            {
                if (anim.enabled)
                {
                    anim.SetFloat("Blend", 1);
                }
                else
                {
                    anim.transform.rotation = Quaternion.Euler(-90, 180, 0);
                }
            }
        }

        private static void DoTex(GameObject card, int card_value)
        {
            SetView(card, card_value);
            SetTexture(card, card_value);
        }

        private static void DoSprite(GameObject card, int card_value)
        {
            // A hidden card returns here without touching the sprite.
            card.gameObject.SetActive(card_value != -2);
            if (card_value == -2)
            {
                return;
            }

            if (card_value == -1)
            {
                card.GetComponent<SpriteRenderer>().sprite = Singleton.backCard;
            }
            else
            {
                card.GetComponent<SpriteRenderer>().sprite = Singleton.cards[card_value];
            }
        }

        private void Awake()
        {
            Singleton = this;
        }
    }
}
