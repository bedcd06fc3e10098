// Stand-in for UniCraft: its presence in a scene marks a UniCraft level.
using UnityEngine;

public class UniCraft : MonoBehaviour
{
}
