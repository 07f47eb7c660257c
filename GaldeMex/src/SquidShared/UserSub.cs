/*
 * Links a user to a subscription until FIN. The user and subscription properties search their
 * loaded lists on each access and return null when nothing matches.
 */
using System;
using System.Linq;

using Newtonsoft.Json;

namespace SquidShared
{
	public class UserSub : ISquidTable<UserSub>
	{
		public int ID_USER_FK;
		public int ID_SUB_FK;
		public DateTime FIN;
		public bool isFree = true;

		[JsonIgnore]
		public User user => ISquidTable<User>.All
			.Where(q => q.id == ID_USER_FK)
			.FirstOrDefault();

		[JsonIgnore]
		public Subscription subscription =>  ISquidTable<Subscription>.All
			.Where(q => q.id == ID_SUB_FK)
			.FirstOrDefault();
	}
}
