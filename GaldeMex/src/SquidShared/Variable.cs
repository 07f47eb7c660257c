/*
 * Row type for weather variables. It holds the GRIB parameters used in requests and display
 * settings, and keeps runtime-only members out of JSON. Its display names are resolved through the
 * Language and LocalizedString tables for the current translation language, with EN as the
 * fallback. Its active state and colour gradient are looked up by this variable's id in the
 * ActiveVariable, Display and ColorGradient tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SquidShared
{
    public class Variable : ISquidTable<Variable>
	{
		public String Alias;
		public String Param1;
		public String Param2;
		public String Label { get; set; }
		public int Level;
		public int TypeLevel;
		public String TranslateKey;
		public String Unit;

		public double isoSpacing;
		public double viewDensity;


        [Newtonsoft.Json.JsonIgnore]
        public Func<double, double> Converter = null;
        [Newtonsoft.Json.JsonIgnore]
        public List<VariableRepresentation> Representations = null;
        [Newtonsoft.Json.JsonIgnore]
        public VariableFamily Family = VariableFamily.None;


		[Newtonsoft.Json.JsonIgnore]
		public ActiveVariable Active { get { return ActiveVariable.All.Where(t => t.id == id).FirstOrDefault(); } }

		[Newtonsoft.Json.JsonIgnore]
		public String CleanName { get {
				// Without a key the Label is shown, and a key that does not start with @ is shown
				// as it is. Only @ keys are looked up as translations.
				if (TranslateKey == null)
					return Label;
				else if (!TranslateKey.StartsWith("@"))
					return TranslateKey;

				String currentLanguage = GaldeMex.Controller.translate.language;
				String currentLocName = GetNameForLanguage(currentLanguage);
				if (currentLocName == null)
					currentLocName = GetNameForLanguage("EN");
				return currentLocName;
			} }

		[Newtonsoft.Json.JsonIgnore]
		public String CleanShortName { get {
				if (TranslateKey == null)
					return Label;
				else if (!TranslateKey.StartsWith("@"))
					return TranslateKey;

				String currentLanguage = GaldeMex.Controller.translate.language;
				String currentLocName = GetShortNameForLanguage(currentLanguage);
				if (currentLocName == null)
					currentLocName = GetShortNameForLanguage("EN");
				return currentLocName;
			} }

		String GetNameForLanguage(String lang) {
			// An unknown language name yields id 0 through FirstOrDefault, which then matches only
			// strings stored under language 0.
			int langId = Language.All.Where(t => t.Name == lang).Select(t => t.id).FirstOrDefault();
			return LocalizedString.All.Where(t => t.LanguageId == langId && t.Key == TranslateKey).Select(t => t.Value).FirstOrDefault();
		}

		String GetShortNameForLanguage(String lang) {
			int langId = Language.All.Where(t => t.Name == lang).Select(t => t.id).FirstOrDefault();
			// Short forms are stored under the key with each / replaced by /Short/, so @a/b is
			// looked up as @a/Short/b. When there is no short form, the full name is used.
			String result = LocalizedString.All.Where(t => t.LanguageId == langId && t.Key == TranslateKey.Replace("/", "/Short/")).Select(t => t.Value).FirstOrDefault();
			if (result != null)
				return result;
			else
				return GetNameForLanguage(lang);
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool HasTwoParam
        {
			get
			{
				// True only when Param2 is set and differs from Param1, as for a wind variable
				// requested as UGRD and VGRD.
				return Param1 != Param2 && Param2 != null && Param2 != "";
			}
        }


		public ColorGradient GetGradient() {
			// Display links this variable's id to display types. The first ColorGradient for any
			// of those types is returned, or null if there is none.
			List<int> gradientRef = Display.All.Where(t => t.ID_VAR_FK == id).Select(t => t.ID_TYPE_FK).ToList();
			return ColorGradient.All.Where(t => gradientRef.Contains(t.ID_DISPLAY_TYPE_FK)).FirstOrDefault();
		}

    }
}
