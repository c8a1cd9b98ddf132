using UnityEngine;

/// <summary>
/// Marks a path node that units standing near it cannot be attacked from; Agent skips such nodes
/// when it looks for the closest point of a path.
/// </summary>
public class UnAttackable : MonoBehaviour
{
}
