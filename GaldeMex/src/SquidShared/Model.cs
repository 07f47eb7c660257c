/*
 * Represents a model row whose computed properties look up related rows in other tables by this
 * model's id. They resolve a display name, localized through LocalizedString when the translate
 * key starts with "@", the matching active record, the model's variables, its expanded time steps
 * and its geographic areas. Every computed property is marked JsonIgnore, so JSON serialization
 * leaves it out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SquidShared
{
    public class Model : ISquidTable<Model>
	{
		public String LIB;
		public float PRECISION;
		public String TranslateKey;

		[Newtonsoft.Json.JsonIgnore]
		public String CleanName { get {
				// With no key, LIB is used. A key without a leading "@" is shown as written. An
				// "@" key is looked up in the current language, then in "EN", and the result can
				// still be null.
				if (TranslateKey == null)
					return LIB;
				else if (!TranslateKey.StartsWith("@"))
					return TranslateKey;

				String currentLanguage = GaldeMex.Controller.translate.language;
				String currentLocName = GetNameForLanguage(currentLanguage);
				if (currentLocName == null)
					currentLocName = GetNameForLanguage("EN");
				return currentLocName;
			}
        }

		String GetNameForLanguage(String lang) {
			// An unknown language name yields langId 0 through FirstOrDefault.
			int langId = Language.All.Where(t => t.Name == lang).Select(t => t.id).FirstOrDefault();
			return LocalizedString.All.Where(t => t.LanguageId == langId && t.Key == TranslateKey).Select(t => t.Value).FirstOrDefault();
		}

		[Newtonsoft.Json.JsonIgnore]
		public ActiveModel Active { get { return ActiveModel.All.Where(t => t.id == id).FirstOrDefault(); } }

		[Newtonsoft.Json.JsonIgnore]
		public IEnumerable<Variable> Variables
		{
			get
			{
				List<int> ListID = ModelVar.All.Where(t => t.ID_MODEL_FK == id).Select(t => t.ID_VAR_FK).ToList();
				// Only variables with an active record flagged isOkForSquidMobile are kept,
				// ordered by that record's DisplayIndex.
				return Variable.All.Where(t => ListID.Contains(t.id) && t.Active != null && t.Active.isOkForSquidMobile).OrderBy(t => t.Active.DisplayIndex);
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public IEnumerable<int> StepList
		{
			get
            {
				IEnumerable<Steps> lsStep = Steps.All.Where(t => t.ID_MOD_FK == id);
				List<int> result = new List<int>();
				foreach (Steps s in lsStep)
					for (int i = s.STEPFROM; i <= s.STEPTO; i += s.STEPDT)
						result.Add(i);
				return result.OrderBy(t => t).Distinct();
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public List<Area> ModelAreas
		{
			get
			{
				List<int> myZonesMod = ResZoneSubMod.All.Where(t => t.ID_MOD_FK == id && t.isActive).Select(t => t.ID_ZONE_FK).ToList();
				// Only active zone links count.
				return ZoneGeo.All.Where(t=>myZonesMod.Contains(t.id)).ToList().Select(t => new Area(t.NAME, t.NW_LAT, t.NW_LON, t.SE_LAT, t.SE_LON, t.ROUTINGNAME)).ToList();
            }
		}
	}
}
