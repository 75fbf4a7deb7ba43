/*
 * Lays out one shuffled deck on screen and then steps through a timed showing sequence. Start
 * first fills the grid of show positions, then copies and shuffles the deck index list from
 * CardDeck, timing that step with a Stopwatch. It creates one card object per shuffled index under
 * goParent at goOrigin's position, then starts a coroutine that waits through several pauses,
 * walks the players twice and finally shows goButton. ResetScene reloads the scene at build index
 * 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using UnityEngine.SceneManagement;

public class CreateDeck : MonoBehaviour {

    public CardDeck cd;
    public GameObject goPrefab;
    public GameObject goParent;
    public GameObject goOrigin;


    List<GameObject> goDeckList;
    List<int> DeckNumList;

    public GameObject goButton;


    public List<RectTransform> rectPlayerPosList;
    public List<PrefabPlayer> pfPlayerList;


   
    List<Vector2> v2ShowAllCardList = null;

    void Start()
    {
        Initv2ShowCardList();

        var watch = new Stopwatch();
        watch.Start();
        // This relies on CardDeck.Awake having filled DeckNumList already, which Unity does before
        // any Start for objects active when the scene loads.
        DeckNumList = ClearDeck();
        watch.Stop();
        UnityEngine.Debug.Log("Time : " + watch.Elapsed + " : " + DeckNumList.Count);

        goDeckList = new List<GameObject>();

        watch.Reset();
        watch.Start();
        for (int i = 0; i < DeckNumList.Count; i++)
        {

            int iNumSub = i % 13;
            int iNumMain = i / 13;


            GameObject goClone = Instantiate(goPrefab, Vector3.zero, Quaternion.identity);
            int iClone = DeckNumList[i];
            Sprite spCard = cd.DeckList[DeckNumList[i]];

            // Setting parent keeps the clone's world position, so the next two lines then move it
            // onto the origin and copy the prefab's scale.
            goClone.transform.parent = goParent.transform;
            goClone.transform.position = goOrigin.transform.position;
            goClone.transform.localScale = goPrefab.transform.localScale;


            goDeckList.Add(goClone);
        }
        watch.Stop();
        UnityEngine.Debug.Log("Time Gen : " + watch.Elapsed + " : ");


        StartCoroutine(IenumShowAllCard());

    }


    void Update()
    {

    }

    /// <summary>
    /// Returns a random ordering of the deck indices without changing cd.DeckNumList: each pass
    /// moves one random entry from the working copy to the result. With [0,1,2], drawing position 1
    /// gives [1] and leaves [0,2]; the integer Random.Range never returns its upper bound, so every
    /// pick is a valid position.
    /// </summary>
    public List<int> ClearDeck()
    {
        List<int> listBuff = new List<int>(cd.DeckNumList.ToArray()); ;
        List<int> listNew = new List<int>();

        while (listBuff.Count > 0)
        {
            int iRan = Random.Range(0, listBuff.Count);
            listNew.Add(listBuff[iRan]);
            listBuff.RemoveAt(iRan);
        }

        return listNew;
    }


    public void Initv2ShowCardList()
    {
        // Init ShowList
        v2ShowAllCardList = new List<Vector2>();
        for (int y = 0; y < 13; y++)
        {
            for (int x = 0; x < 4; x++)
            {
                // Thirteen columns by four rows give 52 slots, filled column by column: x steps 60
                // from -360 to 360 and y steps -80 from 100 to -140, so y=12, x=3 yields (360,
                // -140).
                v2ShowAllCardList.Add(new Vector2(-360 + (y * 60), 100 + (x * (-80))));
            }
        }
    }

    IEnumerator IenumShowAllCard()
    {
        iTween.Stop();
        yield return new WaitForSeconds(2f);

        Vector2 v2From = goOrigin.GetComponent<RectTransform>().anchoredPosition - goParent.GetComponent<RectTransform>().anchoredPosition;

        yield return new WaitForSeconds(1f);

        yield return new WaitForSeconds(2f);

        yield return new WaitForSeconds(2f);


        // count runs straight across both loops: the first pairs player i with deck card i, and
        // the second pairs player (count - players) with card count. goDeckList therefore needs at
        // least twice as many cards as there are players.
        int count = 0;

        for (int index = count; index < pfPlayerList.Count; index++)
        {
            PrefabPlayer pfPlayer = pfPlayerList[count];
            PrefabCard pfCard = goDeckList[count].GetComponent<PrefabCard>();
            count++;
            yield return new WaitForSeconds(0.25f);
        }

        for (int index = count; index < pfPlayerList.Count * 2; index++)
        {
            PrefabPlayer pfPlayer = pfPlayerList[count - pfPlayerList.Count];
            PrefabCard pfCard = goDeckList[count].GetComponent<PrefabCard>();
            count++;

            yield return new WaitForSeconds(0.25f);
        }

    


        yield return new WaitForSeconds(0.5f);

        yield return new WaitForSeconds(2f);

        goButton.SetActive(true);


    }


    public void ResetScene()
    {
        SceneManager.LoadScene(0);
    }

}
