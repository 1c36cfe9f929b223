/*
 * Custom attribute that only stores the Type given to its constructor.
 */
namespace CYRINO.Dravalin
{
	public class MonoPInvokeCallbackAttribute : System.Attribute
	{
	    public MonoPInvokeCallbackAttribute(System.Type t)
	    {
	        type = t;
	    }
	    protected System.Type type;
	}
}
