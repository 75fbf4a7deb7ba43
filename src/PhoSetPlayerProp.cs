/*
 * Empty MonoBehaviour with no fields or methods; attaching it does nothing.
 */
using UnityEngine;
using ExitGames.Client.Photon;
public class PhoSetPlayerProp : MonoBehaviour
{
}
