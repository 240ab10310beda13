/*
 * Component with empty Start and Update methods; it has no behaviour.
 */
using UnityEngine;

public class BeatListing : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
