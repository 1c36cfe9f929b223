/*
 * Request states Waiting, Reading and Done, valued 0, 1 and 2 by declaration order.
 */
namespace HTTP
{
	public enum RequestState
	{
		Waiting,
		Reading,
		Done
	}
}
