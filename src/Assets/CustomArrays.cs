/*
 * Wraps a serializable GameObject array with a read-only indexer and methods that replace it with
 * empty arrays.
 */
using UnityEngine;
using System;

[Serializable()]
public class CustomArrays
{
    public GameObject[] Array;
    public GameObject this[int index]
    {
        get
        {
            return this.Array[index];
        }
    }
    public void CustomArray()
    {
        Array = new GameObject[4];
    }
    /// <summary>
    /// Despite its name, index sets the new array's length.
    /// </summary>
    public void CustomArray(int index)
    {
        Array = new GameObject[index];
    }
}
