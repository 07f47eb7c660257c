/*
 * A gradient row whose Colors are found on each access by scanning every loaded ColVal whose
 * ID_COLOR_FK equals its id.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace SquidShared
{
	public class ColorGradient : ISquidTable<ColorGradient>
	{
		
		public int ID_DISPLAY_TYPE_FK;
		public string LIB;

		[JsonIgnore]
		public IEnumerable<ColVal> Colors => ColVal.All.Where(t => t.ID_COLOR_FK == id);
	}
}
