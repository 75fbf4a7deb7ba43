/*
 * Test setup that creates one player from a prefab at the origin and places it under a parent
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestCreatePlayer : MonoBehaviour
{
    public GameObject goParent;
    public GameObject goPFPlayer;

    public List<Sprite> sFaceList;

    public PDPosition pdDealer;
    public PDPosition pdLocalPlayer;
    public List<PDPosition> pdPlayerList;

    void Start()
    {
        GameObject go = Instantiate(goPFPlayer, Vector3.zero, Quaternion.identity);
        // Setting transform.parent keeps the world position, so the new object stays at the
        // origin.
        go.transform.parent = this.goParent.transform;
        PDPlayer pd = go.GetComponent<PDPlayer>();
    }

    void Update()
    {

    }
}
