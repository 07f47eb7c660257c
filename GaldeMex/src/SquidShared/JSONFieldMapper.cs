/*
 * Turns one string into a write on an object: the generic subclass casts the object to T and hands
 * both to its stored action.
 */
using System;

namespace SquidShared
{
	public abstract class JSONFieldMapper
	{
		public virtual void Map(object inObject, string value)
		{
			throw new Exception("Must implement abstract class");
		}
	}

	public class JSONInternalFieldMapper<T> : JSONFieldMapper
	{
		public Action<string, T> action;

		public override void Map(object inObject, string value)
		{
			// The cast throws InvalidCastException when the object is not a T.
			action.Invoke(value, (T)inObject);
		}
	}


}
