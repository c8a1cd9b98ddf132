// Stand-in for the effects pack's EffectSettings component: the effect's target and whether it homes in on it.
using UnityEngine;

public class EffectSettings : MonoBehaviour
{
	public GameObject Target;
	public bool IsHomingMove;
}
