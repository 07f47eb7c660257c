/*
 * Link rows pairing model ids with variable ids, read by Model.Variables.
 */
namespace SquidShared
{
	public class ModelVar : ISquidTable<ModelVar>
	{
		public int ID_MODEL_FK;
		public int ID_VAR_FK;
	}

}
