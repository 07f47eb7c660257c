/*
 * A color stop: VAL with R, G, B, A integers, tied to a gradient through ID_COLOR_FK.
 */
namespace SquidShared
{
	public class ColVal : ISquidTable<ColVal>
	{
		public int ID_COLOR_FK;
		public float VAL;
		public int R;
		public int G;
		public int B;
		public int A;
	}
}
