/*
 * A class without members; its instances hold no data.
 */
namespace Zalritor
{
	public class ClientData
	{
	}
}
