using UnityEngine;

/// <summary>
/// Marks an object as a bodypart, so the conveyor's GameOverCollider counts it when it enters.
/// </summary>
public class Bodypart : MonoBehaviour
{
}
