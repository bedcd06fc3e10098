using UnityEngine;

namespace Zalritor
{
	// Game audio component on the Game object (Game plays its own music and blasts).
	public class GameAudio : MonoBehaviour
	{
	}
}
