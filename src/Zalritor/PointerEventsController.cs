/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Zalritor
{
	public class PointerEventsController : MonoBehaviour
	{
	}
}
