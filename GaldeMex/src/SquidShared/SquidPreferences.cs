/*
 * Holds user preferences as item-name/value strings, persisted through DBManager. It also holds a
 * catalog, built on first request, that groups settings by section and records each setting's
 * allowed values, labels, default and type. The constructor loads stored values and publishes
 * itself as Instance. GetPrefType, SetPref, MoveToNext, GetPrefsChoices and the description
 * lookups index the catalog dictionaries directly, so GetPrefCatalog must have run first;
 * GetDefault builds the catalog itself. SetPref changes only memory, and SavePrefs writes storage
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeMex;

namespace SquidShared
{

	/// <summary>
	/// The persisted object: keys are PreferenceItem names from ToString and values are the stored
	/// strings.
	/// </summary>
	public class PrefStorage
	{
		public Dictionary<string, string> prefs;
	}
	public class SquidPreferences
	{
		PrefStorage storage;

		/// <summary>
		/// Section title, then display name, then preference item.
		/// </summary>
		Dictionary<String, Dictionary<string, PreferenceItem>> prefCatalog = null;
		/// <summary>
		/// For each item, stored value maps to (display label, isDefault). MoveToNext and
		/// GetPrefsChoices both follow this dictionary's enumeration order.
		/// </summary>
		Dictionary<PreferenceItem, Dictionary<string, Tuple<string, bool>>> prefValues = null;
		/// <summary>
		/// Drives which values SetPref accepts without checking them against the listed choices.
		/// </summary>
		Dictionary<PreferenceItem, PreferenceType> prefTypes = null;

		static SquidPreferences _instance;
		public static SquidPreferences Instance { get { return _instance; } }
		public SquidPreferences()
		{
			// The most recently constructed instance becomes Instance.
			_instance = this;
			storage = DBManager.LoadItem<PrefStorage>();
			// A loaded object without a dictionary gets an empty one, so lookups read as defaults.
			if (storage.prefs == null)
				storage.prefs = new Dictionary<string, string>();
		}
		public void SavePrefs() {
			DBManager.SaveItem(storage);
		}
		public Dictionary<String, Dictionary<string, PreferenceItem>> GetPrefCatalog()
		{
			// All three dictionaries are rebuilt together, so after ResetPrefCatalog the labels
			// taken from Translate are read again. Each block below registers an item, then its
			// choices, and marks exactly one choice as default, which GetDefault needs.
			if (prefCatalog == null)
			{
				prefCatalog = new Dictionary<String, Dictionary<string, PreferenceItem>>();
				prefValues = new Dictionary<PreferenceItem, Dictionary<string, Tuple<string, bool>>>();
				prefTypes = new Dictionary<PreferenceItem, PreferenceType>();

				AddPref(Translate.Interface, Translate.Language, PreferenceItem.Key_Interface_Language, PreferenceType.TString);
				// "Auto" is the stored value itself, not a language code.
				AddPrefValues(PreferenceItem.Key_Interface_Language, "Auto", "Auto", true);
				AddPrefValues(PreferenceItem.Key_Interface_Language, Translate.French, "FR", false);
				AddPrefValues(PreferenceItem.Key_Interface_Language, Translate.English, "EN", false);


				AddPref(Translate.Interface, Translate.AutoDelete, PreferenceItem.Key_Empty_Old, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_Empty_Old, Translate.On, "true", true);
				AddPrefValues(PreferenceItem.Key_Empty_Old, Translate.Off, "false", false);


				AddPref(Translate.Coordinates, Translate.Coordinatesformat, PreferenceItem.Key_Map_Coordinate_Format, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Map_Coordinate_Format, Translate.DegreesMinutesSeconds, "DMS", true);
				AddPrefValues(PreferenceItem.Key_Map_Coordinate_Format, Translate.DegreesMinutesDecimal, "DMd", false);
				AddPrefValues(PreferenceItem.Key_Map_Coordinate_Format, Translate.DegreesDecimal, "Dd", false);

				AddPref(Translate.Units, Translate.WindSpeed, PreferenceItem.Key_Variable_Wind_Speed, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Variable_Wind_Speed, Translate.Knots, "kts", true);
				AddPrefValues(PreferenceItem.Key_Variable_Wind_Speed, Translate.Mileshour, "mi/h", false);
				AddPrefValues(PreferenceItem.Key_Variable_Wind_Speed, Translate.Kilometerhour, "km/h", false);
				AddPrefValues(PreferenceItem.Key_Variable_Wind_Speed, Translate.Metersecond, "m/s", false);
				AddPrefValues(PreferenceItem.Key_Variable_Wind_Speed, Translate.Beaufort, "bf", false);

				AddPref(Translate.Units, Translate.Pressure, PreferenceItem.Key_Variable_Pressure_Unit, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Variable_Pressure_Unit, Translate.Pascal, "Pa", false);
				AddPrefValues(PreferenceItem.Key_Variable_Pressure_Unit, Translate.hectoPascal, "hPa", true);
				AddPrefValues(PreferenceItem.Key_Variable_Pressure_Unit, Translate.InchesofMercury, "inHg", false);

				AddPref(Translate.Units, Translate.Temperature, PreferenceItem.Key_Variable_Temp, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Variable_Temp, Translate.Celsius, "°C", true);
				AddPrefValues(PreferenceItem.Key_Variable_Temp, Translate.Fahrenheit, "°F", false);

				AddPref(Translate.Units, Translate.GPSSpeed, PreferenceItem.Key_GPS_SpeedUnit, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_GPS_SpeedUnit, Translate.Knots, "kts", true);
				AddPrefValues(PreferenceItem.Key_GPS_SpeedUnit, Translate.Kilometerhour, "km/h", false);
				AddPrefValues(PreferenceItem.Key_GPS_SpeedUnit, Translate.Mileshour, "mi/h", false);
				AddPrefValues(PreferenceItem.Key_GPS_SpeedUnit, Translate.Metersecond, "m/s", false);

				AddPref(Translate.Units, Translate.Distance, PreferenceItem.Key_Variable_Distance, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Variable_Distance, Translate.Kilometer, "km", false);
				AddPrefValues(PreferenceItem.Key_Variable_Distance, Translate.NauticalMile, "nm", true);


				AddPref(Translate.Map, Translate.ShowMeridians, PreferenceItem.Key_ShowMeridians, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_ShowMeridians, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_ShowMeridians, Translate.Off, "false", true);

				AddPref(Translate.Map, Translate.OfflineVector, PreferenceItem.Key_VectorMap, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_VectorMap, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_VectorMap, Translate.Off, "false", true);

				AddPref(Translate.Map, Translate.CapitalOnly, PreferenceItem.Key_CapitalOnly, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_CapitalOnly, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_CapitalOnly, Translate.Off, "false", true);

				AddPref(Translate.Map, Translate.TimeBetweenSteps, PreferenceItem.Key_TimeSteps, PreferenceType.TString);
				// The larger number is listed as Slow, so values run opposite to speed.
				AddPrefValues(PreferenceItem.Key_TimeSteps, Translate.Slow, "5000", false);
				AddPrefValues(PreferenceItem.Key_TimeSteps, Translate.Medium, "500", false);
				AddPrefValues(PreferenceItem.Key_TimeSteps, Translate.Fast, "100", true);

				AddPref(Translate.Map, Translate.EarthColor, PreferenceItem.Key_EarthColor, PreferenceType.TColor);
				// Only the default is listed, but SetPref stores any value beginning with "#" for
				// colour items, so custom colours survive.
				AddPrefValues(PreferenceItem.Key_EarthColor, "Defaut", "#79d13b", true);


				AddPref(Translate.Map, Translate.SeaColor, PreferenceItem.Key_SeaColor, PreferenceType.TColor);
				AddPrefValues(PreferenceItem.Key_SeaColor, "Defaut", "#2d7ffa", true);

				AddPref("Iridium Go!", Translate.UseIridium, PreferenceItem.Key_EnableIridium, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_EnableIridium, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_EnableIridium, Translate.Off, "false", true);

				// Typed entries are stored as given unless blank, in which case SetPref falls back
				// to "guest".
				AddPref("Iridium Go!", "Iridium Login", PreferenceItem.Key_IridiumLogin, PreferenceType.TEnterString);
				AddPrefValues(PreferenceItem.Key_IridiumLogin, "guest", "guest", true);

				AddPref("Iridium Go!", "Iridium Password", PreferenceItem.Key_IridiumPasswd, PreferenceType.TEnterString);
				AddPrefValues(PreferenceItem.Key_IridiumPasswd, "guest", "guest", true);

				AddPref(GaldeMex.Translate.Units, GaldeMex.Translate.Height, PreferenceItem.Key_Variable_Height, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_Variable_Height, Translate.Meters, "m", true);
				AddPrefValues(PreferenceItem.Key_Variable_Height, Translate.Feet, "ft", false);

				AddPref("Auto-Download", Translate.AutoDownloadOnStartup, PreferenceItem.Key_AutoDownload,  PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_AutoDownload, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_AutoDownload, Translate.Off, "false", true);

				AddPref("Auto-Download", Translate.Location, PreferenceItem.Key_AutoDownloadCenteredOnGPS, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_AutoDownloadCenteredOnGPS, Translate.CurrentGPSPos, "true", true);
				AddPrefValues(PreferenceItem.Key_AutoDownloadCenteredOnGPS, Translate.CenteredOnQuery, "false", false);

				AddPref("Auto-Download", Translate.MaxFileSize, PreferenceItem.Key_AutoDownloadMaxSize, PreferenceType.TString);
				// Labels carry the KB suffix and stored values are bare numbers.
				AddPrefValues(PreferenceItem.Key_AutoDownloadMaxSize, "100KB", "100", false);
				AddPrefValues(PreferenceItem.Key_AutoDownloadMaxSize, "500KB", "500", false);
				AddPrefValues(PreferenceItem.Key_AutoDownloadMaxSize, "1000KB", "1000", false);
				AddPrefValues(PreferenceItem.Key_AutoDownloadMaxSize, "5000KB", "5000", true);
				AddPrefValues(PreferenceItem.Key_AutoDownloadMaxSize, "10000KB", "10000", false);

				AddPref("Auto-Download", Translate.AreaSize, PreferenceItem.Key_AutoDownloadArea, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_AutoDownloadArea, "2° x 2°", "2", false);
				AddPrefValues(PreferenceItem.Key_AutoDownloadArea, "5° x 5°", "5", false);
				AddPrefValues(PreferenceItem.Key_AutoDownloadArea, "10° x 10°", "10", true);

				AddPref(Translate.Units, Translate.TimeMode, PreferenceItem.Key_TimeMode, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_TimeMode, "UTC", "UTC", false);
				AddPrefValues(PreferenceItem.Key_TimeMode, "Local", "LOC", true);

				AddPref("GPS & Trace", Translate.GPSActive, PreferenceItem.Key_GPSActive, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_GPSActive, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_GPSActive, Translate.Off, "false", true);

				AddPref("GPS & Trace", Translate.RecordTrace, PreferenceItem.Key_RecordTrace, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_RecordTrace, Translate.On, "true", true);
				AddPrefValues(PreferenceItem.Key_RecordTrace, Translate.Off, "false", false);

				AddPref("GPS & Trace", Translate.TrackedRoute, PreferenceItem.Key_Tracked, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_Tracked, Translate.On, "true", true);
				AddPrefValues(PreferenceItem.Key_Tracked, Translate.Off, "false", false);

				AddPref("GPS & Trace", Translate.RoseActive, PreferenceItem.Key_RoseActive, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_RoseActive, Translate.On, "true", false);
				AddPrefValues(PreferenceItem.Key_RoseActive, Translate.Off, "false", true);



				AddPref("GRIB", Translate.TimeSteps, PreferenceItem.Key_SelectedSteps, PreferenceType.TString);
				AddPrefValues(PreferenceItem.Key_SelectedSteps, "24h", "24", true);
				AddPrefValues(PreferenceItem.Key_SelectedSteps, "48h", "48", false);
				AddPrefValues(PreferenceItem.Key_SelectedSteps, "72h", "72", false);
				// The stored value can be the non-numeric "all" as well as hour counts.
				AddPrefValues(PreferenceItem.Key_SelectedSteps, "all", "all", false);


				AddPref("GRIB", "Compression", PreferenceItem.Key_MailCompression, PreferenceType.TBool);
				AddPrefValues(PreferenceItem.Key_MailCompression, Translate.On, "true", true);
				AddPrefValues(PreferenceItem.Key_MailCompression, Translate.Off, "false", false);

			}
			return prefCatalog;
		}
		public void ResetPrefCatalog()
		{
			// Only the outer catalog is cleared. prefValues and prefTypes keep their old entries
			// until the next GetPrefCatalog replaces all three.
			prefCatalog = null;
		}
		public PreferenceType GetPrefType(PreferenceItem inItem)
		{
			// Before GetPrefCatalog has run, prefTypes is null and this lookup fails.
			return prefTypes[inItem];
		}
		public void SetPref(PreferenceItem inItem, string value)
		{
			string k = inItem.ToString();
			PreferenceType t = GetPrefType(inItem);
			// Values skip the check against listed choices only when a typed-string item gets
			// non-blank text or a colour item gets text starting with "#". Everything else must
			// match a listed value: SetPref(Key_Variable_Temp, "K") stores "°C", the default.
			if ((t != PreferenceType.TEnterString || String.IsNullOrWhiteSpace(value)) && (t != PreferenceType.TColor || value == null || !value.StartsWith("#")))
			{
				if (!prefValues[inItem].ContainsKey(value))
					value = GetDefault(inItem);
			}

			// Guards in case storage was replaced after construction.
			if(storage.prefs==null)
				storage.prefs = new Dictionary<string, string>();
			// Adds or overwrites in memory; nothing persists until SavePrefs.
			if(!storage.prefs.ContainsKey(k))
				storage.prefs.Add(k, value);
			else
				storage.prefs[k] = value;
		}
		public void MoveToNext(PreferenceItem inItem)
		{

			// The current value is either stored or the default. For wind speed stored as "bf",
			// keys are kts, mi/h, km/h, m/s, bf, so the index is 4 and (4 + 1) % 5 = 0 gives
			// "kts". A value not in the list, such as a custom colour, gets index -1 and moves to
			// the first choice.
			string curValue = GetString(inItem);
			List<string> keys = prefValues[inItem].Keys.ToList();
			int curIndex = keys.IndexOf(curValue);
			string nextValue = keys[(curIndex + 1) % keys.Count];

			SetPref(inItem, nextValue);
			Console.WriteLine(curValue + " => " + nextValue);
		}

		string GetDefault(PreferenceItem inItem)
		{
			// Builds the catalog on demand, so GetString works even before anything else has
			// requested it.
			if (prefCatalog == null)
				GetPrefCatalog();
			// First throws if an item has no default choice.
			return prefValues[inItem].Where(t => t.Value.Item2).Select(t => t.Key).First();
		}
		public string GetString(PreferenceItem inItem)
		{
			string k = inItem.ToString();
			// Unstored items read as their default without writing it to storage.
			if (storage.prefs == null || !storage.prefs.ContainsKey(k))
				return GetDefault(inItem);
			return storage.prefs[k];
		}
		public List<string> GetPrefsChoices(PreferenceItem inItem)
		{
			// Labels come back in the same order as the stored values, so a list position maps
			// back through GetValueForDescription.
			return prefValues[inItem].Values.Select(t => t.Item1).ToList();
		}
		public string GetValueForDescription(PreferenceItem inItem, string inValue)
		{
			// This reverse lookup matches on label and returns the first match; an unknown label
			// makes First throw.
			return prefValues[inItem].Where(t => t.Value.Item1 == inValue).Select(t => t.Key).First();

		}
		public string GetDescriptionForValue(PreferenceItem inItem, string inValue)
		{
			try
			{
				// An unknown value or item returns an empty string instead of an exception.
				return prefValues[inItem][inValue].Item1;
			}
			catch
			{
				return "";
			}
		}
		void AddPrefValues(PreferenceItem inPref, string label, string value, bool isDefault)
		{
			// The inner dictionary is created on an item's first choice. Add throws if the same
			// value is listed twice for an item.
			if (!prefValues.ContainsKey(inPref))
				prefValues.Add(inPref, new Dictionary<string, Tuple<string, bool>>());
			prefValues[inPref].Add(value, new Tuple<string, bool>(label, isDefault));
		}

		void AddPref(string inSection, string inName, PreferenceItem inPref, PreferenceType inType)
		{
			if (!prefCatalog.ContainsKey(inSection))
				prefCatalog.Add(inSection, new Dictionary<string, PreferenceItem>());
			// Add throws on a display name repeated within a section or an item registered twice.
			prefCatalog[inSection].Add(inName, inPref);
			prefTypes.Add(inPref, inType);
		}
	}
}
