/*
 * Builds one combined card-sprite deck from four separate sprite lists, plus a parallel list of
 * deck indices (0, 1, 2, ...) that other scripts copy and shuffle, so a card is picked as an index
 * into DeckList.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardDeck : MonoBehaviour
{

    public List<Sprite> DeckList;

    public List<Sprite> CardA;
    public List<Sprite> CardB;
    public List<Sprite> CardC;
    public List<Sprite> CardD;
    public Sprite CardBack = null;


    public List<int> DeckNumList;



    void Awake()
    {
        DeckList = new List<Sprite>();
        // CardA sets the loop length, so CardB, CardC and CardD must each hold at least as many
        // sprites; each index adds four cards in D, C, B, A order.
        for (int i = 0; i < CardA.Count; i++)
        {
            DeckList.Add(CardD[i]);
            DeckList.Add(CardC[i]);
            DeckList.Add(CardB[i]);
            DeckList.Add(CardA[i]);
        }

        DeckNumList = new List<int>();
        for(int i = 0; i < DeckList.Count;i++)
        {
            DeckNumList.Add(i);
        }
    }

    public void AddDeck( List<Sprite> deckList , List<Sprite> cardList )
    {
        foreach (var item in cardList)
        {
            deckList.Add(item);
        }
    }




}
