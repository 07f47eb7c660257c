/*
 * A subscription row filled from the server's label, inapp and isActiv fields.
 */
namespace SquidShared
{
	public class Subscription : ISquidTable<Subscription>
	{
		
		public string LIB;
		public int IS_ACTIV;
		public string INAPP;
	}
}
