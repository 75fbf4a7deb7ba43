/*
 * A plain data class with one integer field and one string field.
 */
using UnityEngine;
using UnitySocketIO;
using UnitySocketIO.SocketIO;
using UnitySocketIO.Events;

public class TestObject
{
    public int test;
    public string test2;
}
