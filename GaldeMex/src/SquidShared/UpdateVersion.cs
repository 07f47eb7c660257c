/*
 * Per-table record of the highest row version applied, sent back as tables.
 */
namespace SquidShared
{
	public class UpdateVersion : ISquidTable<UpdateVersion>
	{
		public string TABLE_NAME;
		public int NUMBER_LAST_MOD;
	}

}
