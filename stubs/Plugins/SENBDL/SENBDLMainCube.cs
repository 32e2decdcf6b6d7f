// Stand-in for SE Natural Bloom & Dirty Lens: the main cube component that SENBDLGlobal refers to.
using UnityEngine;

public class SENBDLMainCube : MonoBehaviour
{
}
