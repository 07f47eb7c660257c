/*
 * A user whose Subscriptions are found by scanning every loaded UserSub for its id.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace SquidShared
{
	public class User : ISquidTable<User>
	{
		[JsonIgnore]
		public IEnumerable<UserSub> Subscriptions => ISquidTable<UserSub>.All.Where(t => t.ID_USER_FK == id);
	}
}
