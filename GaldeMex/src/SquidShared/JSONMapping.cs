/*
 * Builds the lookups that turn server JSON into local rows. Initialize registers, for each server
 * table name, the generic update and save routines, and for each type-and-key pair a mapper that
 * parses a string and writes one field. Update calls ShouldIgnore, GetProcessMethod and Save with
 * table names and UpdateField with each key of an item, so Initialize must run first; until then
 * the dictionaries are null. Mapper keys are the type name, a dash and the JSON key, such as
 * "ColVal-r".
 */
using System;
using System.Collections.Generic;

namespace SquidShared
{
	public static class JSONMapping
	{
		/// <summary>
		/// Runs once: later calls return at once because mappers is already set. Dictionary.Add
		/// throws on a repeated key, so each table name and each type-key pair can be registered
		/// only once.
		/// </summary>
		public static void Initialize()
		{
			if (mappers != null)
				return;

			mappers = new Dictionary<string, JSONFieldMapper>();
			updaters = new Dictionary<string, UpdateMethodDelegate>();
			savers = new Dictionary<string, SaveMethodDelegate>();

			//Colors

			AddTable<ColorGradient>("colorGradient");
			AddIntMapping<ColorGradient>("id", (v, t) => t.id = v);
			AddIntMapping<ColorGradient>("displayTypeId", (v, t) => t.ID_DISPLAY_TYPE_FK = v);
			AddStringMapping<ColorGradient>("label", (v, t) => t.LIB = v);



			AddTable<ColVal>("colorValue");
			AddIntMapping<ColVal>("id", (v, t) => t.id = v);
			AddIntMapping<ColVal>("colorGradientId", (v, t) => t.ID_COLOR_FK = v);
			AddFloatMapping<ColVal>("value", (v, t) => t.VAL = v);
			AddIntMapping<ColVal>("r", (v, t) => t.R = v);
			AddIntMapping<ColVal>("g", (v, t) => t.G = v);
			AddIntMapping<ColVal>("b", (v, t) => t.B = v);
			AddIntMapping<ColVal>("a", (v, t) => t.A = v);

			//Subscription

			AddTable<Subscription>("subscription");
			AddIntMapping<Subscription>("id", (v, t) => t.id = v);
			AddStringMapping<Subscription>("label", (v, t) => t.LIB = v);
			AddStringMapping<Subscription>("inapp", (v, t) => t.INAPP = v);
			AddIntMapping<Subscription>("isActiv", (v, t) => t.IS_ACTIV = v);
			// Ignored keys get a no-op mapper, so UpdateField neither writes nor logs them.
			IgnoreMapping<Subscription>("name");
			IgnoreMapping<Subscription>("level");
			IgnoreMapping<Subscription>("features");

			//Weather Models

			AddTable<Model>("weatherModel");
			AddIntMapping<Model>("id", (v, t) => t.id = v);
			AddStringMapping<Model>("name", (v, t) => t.LIB = v);
			AddFloatMapping<Model>("resolution", (v, t) => t.PRECISION = v);
			AddStringMapping<Model>("label", (v, t) => t.TranslateKey = v);
			IgnoreMapping<Model>("color");
			IgnoreMapping<Model>("typeId");

			AddTable<Variable>("weatherVariable");
			AddIntMapping<Variable>("id", (v, t) => t.id = v);
			AddStringMapping<Variable>("name", (v, t) => t.Label = v);
			AddStringMapping<Variable>("alias", (v, t) => t.Alias = v);
			// Null stays null; any other value is stored upper-cased.
			AddStringMapping<Variable>("param1", (v, t) => t.Param1 = v != null ? v.ToUpper() : null);
			AddStringMapping<Variable>("param2", (v, t) => t.Param2 = v != null ? v.ToUpper() : null);
			AddIntMapping<Variable>("varLevel", (v, t) => t.Level = v);
			AddIntMapping<Variable>("typeLevel", (v, t) => t.TypeLevel = v);
			IgnoreMapping<Variable>("band1");
			IgnoreMapping<Variable>("band2");
			AddStringMapping<Variable>("label", (v, t) => t.TranslateKey = v);
			AddStringMapping<Variable>("unit", (v, t) => t.Unit = v);

			AddTable<ModelVar>("supportedWeatherVariable");
			AddIntMapping<ModelVar>("id", (v, t) => t.id = v);
			AddIntMapping<ModelVar>("weatherModelId", (v, t) => t.ID_MODEL_FK = v);
			AddIntMapping<ModelVar>("weatherVariableId", (v, t) => t.ID_VAR_FK = v);

			AddTable<Steps>("weatherModelStep");
			AddIntMapping<Steps>("id", (v, t) => t.id = v);
			AddIntMapping<Steps>("modelId", (v, t) => t.ID_MOD_FK = v);
			AddIntMapping<Steps>("first", (v, t) => t.STEPFROM = v);
			AddIntMapping<Steps>("last", (v, t) => t.STEPTO = v);
			AddIntMapping<Steps>("delta", (v, t) => t.STEPDT = v);

			//Zones

			AddTable<ZoneGeo>("forecastArea");
			AddIntMapping<ZoneGeo>("id", (v, t) => t.id = v);
			AddStringMapping<ZoneGeo>("name", (v, t) => t.NAME = v);
			AddStringMapping<ZoneGeo>("label", (v, t) => t.LABEL = v);
			// The four box edges become the NW corner (top, left) and the SE corner (bottom,
			// right).
			AddFloatMapping<ZoneGeo>("top", (v, t) => t.NW_LAT = v);
			AddFloatMapping<ZoneGeo>("left", (v, t) => t.NW_LON = v);
			AddFloatMapping<ZoneGeo>("bottom", (v, t) => t.SE_LAT = v);
			AddFloatMapping<ZoneGeo>("right", (v, t) => t.SE_LON = v);
			AddStringMapping<ZoneGeo>("routingName", (v, t) => t.ROUTINGNAME = v);
			IgnoreMapping<ZoneGeo>("runtimes");
			IgnoreMapping<ZoneGeo>("arrival");


			AddTable<ResZoneSubMod>("forecastLicense");
			AddIntMapping<ResZoneSubMod>("id", (v, t) => t.id = v);
			AddIntMapping<ResZoneSubMod>("subscriptionId", (v, t) => t.ID_SUB_FK = v);
			AddIntMapping<ResZoneSubMod>("weatherModelId", (v, t) => t.ID_MOD_FK = v);
			AddIntMapping<ResZoneSubMod>("forecastAreaId", (v, t) => t.ID_ZONE_FK = v);

			AddTable<Display>("display");
			AddIntMapping<Display>("id", (v, t) => t.id = v);
			AddIntMapping<Display>("weatherVariableId", (v, t) => t.ID_VAR_FK = v);
			AddIntMapping<Display>("displayTypeId", (v, t) => t.ID_TYPE_FK = v);

			AddTable<ActiveModel>("weatherModelSquidMobile");
			AddIntMapping<ActiveModel>("id", (v, t) => t.id = v);
			AddBoolMapping<ActiveModel>("isOkForSquidMobile", (v, t) => t.isOkForSquidMobile = v);
			AddIntMapping<ActiveModel>("displayIndex", (v, t) => t.DisplayIndex = v);
			IgnoreMapping<ActiveModel>("label");
			IgnoreMapping<ActiveModel>("isOkForSquidDirect");
			IgnoreMapping<ActiveModel>("filterLevel");

			AddTable<ActiveVariable>("weatherVariableSquidMobile");
			AddIntMapping<ActiveVariable>("id", (v, t) => t.id = v);
			AddBoolMapping<ActiveVariable>("isOkForSquidMobile", (v, t) => t.isOkForSquidMobile = v);
			AddIntMapping<ActiveVariable>("displayIndex", (v, t) => t.DisplayIndex = v);
			AddFloatMapping<ActiveVariable>("displaySize", (v, t) => t.scaleMax = v);
			AddStringMapping<ActiveVariable>("chartMode", (v, t) => t.chartMode = v);
			IgnoreMapping<ActiveVariable>("label");
			IgnoreMapping<ActiveVariable>("isOkForSquidDirect");
			IgnoreMapping<ActiveVariable>("filterLevel");

			AddTable<Language>("language");
			AddIntMapping<Language>("id", (v, t) => t.id = v);
			AddStringMapping<Language>("name", (v, t) => t.Name = v);
			IgnoreMapping<Language>("label");

			AddTable<LocalizedString>("localizedString");
			AddIntMapping<LocalizedString>("id", (v, t) => t.id = v);
			AddIntMapping<LocalizedString>("languageId", (v, t) => t.LanguageId = v);
			AddStringMapping<LocalizedString>("key", (v, t) => t.Key = v);
			AddStringMapping<LocalizedString>("value", (v, t) => t.Value = v);
		}

		/// <summary>
		/// Registers a server table name: updaters sends its items to Update.UpdateMethod&lt;T&gt;,
		/// and savers persists its list through DBManager.SaveTable&lt;T&gt;. Only names added here
		/// pass ShouldIgnore.
		/// </summary>
		private static void AddTable<T>(string inString) where T : ISquidTable<T>, IWithId, new()
		{
			updaters.Add(inString, Update.UpdateMethod<T>);
			savers.Add(inString, DBManager.SaveTable<T>);
		}


		private static void IgnoreMapping<T>(string inString)
		{
			JSONInternalFieldMapper<T> mapper = new JSONInternalFieldMapper<T> { action = (string value, T inObject) => { } };

			mappers.Add(typeof(T).Name + "-" + inString, mapper);
		}

		private static void AddIntMapping<T>(string inString, Action<int, T> inAction)
		{
			// Int32.Parse throws on null or non-integer text such as "1.5"; UpdateField catches
			// this, and the field keeps its old value.
			JSONInternalFieldMapper<T> mapper = new JSONInternalFieldMapper<T> { action = (string value, T inObject) => { inAction.Invoke(Int32.Parse(value), inObject); } };

			mappers.Add(typeof(T).Name + "-" + inString, mapper);
		}

		private static void AddBoolMapping<T>(string inString, Action<bool, T> inAction)
		{
			// Only the exact string "1" gives true; "0", "true" and null all give false.
			JSONInternalFieldMapper<T> mapper = new JSONInternalFieldMapper<T> { action = (string value, T inObject) => { inAction.Invoke(value == "1", inObject); } };

			mappers.Add(typeof(T).Name + "-" + inString, mapper);
		}

		private static void AddFloatMapping<T>(string inString, Action<float, T> inAction)
		{
			JSONInternalFieldMapper<T> mapper = new JSONInternalFieldMapper<T>
			{
				action = (string value, T inObject) =>
				{
					// Parses with the culture from the shared JSON settings, so the decimal
					// separator does not follow the device culture.
					inAction.Invoke(float.Parse(value, GaldeMex.Constants.jsonSettings.Culture), inObject);
				}
			};

			mappers.Add(typeof(T).Name + "-" + inString, mapper);
		}

		private static void AddStringMapping<T>(string inString, Action<string, T> inAction)
		{
			JSONInternalFieldMapper<T> mapper = new JSONInternalFieldMapper<T> { action = (string value, T inObject) => { inAction.Invoke(value, inObject); } };

			mappers.Add(typeof(T).Name + "-" + inString, mapper);
		}

		/// <summary>
		/// Keyed by type name and JSON key.
		/// </summary>
		private static Dictionary<string, JSONFieldMapper> mappers;
		/// <summary>
		/// Both keyed by server table name; AddTable puts each name into both.
		/// </summary>
		private static Dictionary<string, UpdateMethodDelegate> updaters;
		private static Dictionary<string, SaveMethodDelegate> savers;

		/// <summary>
		/// A table counts as known only if AddTable registered it; unknown names are logged and
		/// skipped by the caller.
		/// </summary>
		public static bool ShouldIgnore(string tableName)
		{
			if (!updaters.ContainsKey(tableName))
			{
				System.Console.WriteLine("Ignoring table: " + tableName);
				return true;
			}

			return false;
		}

		public static void Save(string tableName)
		{
			// The indexer throws KeyNotFoundException for an unregistered name, so callers check
			// ShouldIgnore first.
			savers[tableName]();
		}

		public static UpdateMethodDelegate GetProcessMethod(string tableName)
		{
			return updaters[tableName];
		}

		/// <summary>
		/// Looks up the mapper by the item's runtime type name, which must equal the T used at
		/// registration. Every failure, whether no mapper for the key or a parse error, is caught
		/// and logged. For example, a key "foo" on a Model logs "Impossible to update Model-foo to
		/// value ...", and the rest of the item is still applied.
		/// </summary>
		public static void UpdateField(object item, string key, string data)
		{
			try
			{
				mappers[item.GetType().Name + "-" + key].Map(item, data);
			}
			catch
			{
				System.Console.WriteLine("Impossible to update " + item.GetType().Name + "-" + key + " to value " + data);
			}
		}
	}
}
