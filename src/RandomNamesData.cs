/*
 * Asset holding the pool of names that CPUs are given.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "RandomNamesData", menuName = "Custom/Names", order = 1)]
public class RandomNamesData : ScriptableObject
{
    public string[] Names;
}
