/*
 * Declares an empty MonoBehaviour component that adds no fields, methods or behaviour.
 */
using UnityEngine;

public class KxLibraryiCloud : MonoBehaviour
{	
}
