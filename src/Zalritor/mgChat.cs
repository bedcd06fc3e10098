using UnityEngine;

namespace Zalritor
{
	// In-game chat component on the Game object (the lobby chat is SuperChat).
	public class mgChat : MonoBehaviour
	{
	}
}
