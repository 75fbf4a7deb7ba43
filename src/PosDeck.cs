/*
 * Holds a list of PrefabPosition seat layouts assigned on the component.
 */
using System.Collections.Generic;

using UnityEngine;


public class PosDeck : MonoBehaviour
{
    public List<PrefabPosition> pfPosList;
}
