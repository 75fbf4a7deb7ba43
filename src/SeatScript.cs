/*
 * Seat component whose Start and Click handlers do nothing.
 */
using Pokdeng;
using UnityEngine;

public class SeatScript : MonoBehaviour {

    void Start() {

    }
    
    public void Click() {
    }
}
