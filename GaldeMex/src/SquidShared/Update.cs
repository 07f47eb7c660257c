/*
 * Pulls table changes from the update server and applies them to the in-memory lists before saving
 * them. StartUpdate posts the credentials and a JSON request listing the active subscription ids
 * and each table's last version. In the reply, the data array holds tables, each with a name and
 * items that carry an op and an object. Each item raises its table's version and is routed through
 * JSONMapping to UpdateMethod<T>, which upserts or deletes by id. Each table is then saved, and
 * the version list is saved last.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GaldeMex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SquidShared
{
	public static class Update
	{
		public static async Task StartUpdate()
		{
			try
			{
				var resultString = await InitiateCom(CommonParam.Instance.EMAIL, CommonParam.Instance.PASSWORD, GetSubscriptionId());
				// A null or very short reply ends the update without touching any table.
				if (resultString == null || resultString.Length < 15)
				{
					return;
				}
				JObject o = (JObject)JsonConvert.DeserializeObject(resultString, Constants.jsonSettings);
				// Must come before GetTables, whose lookups read the dictionaries Initialize
				// builds.
				JSONMapping.Initialize();
				GetTables(o.GetValue("data") as JArray);
				// Saved after every table, so versions reloaded after a failure are the ones
				// written.
				DBManager.SaveTable<UpdateVersion>();

				System.Console.WriteLine("Updates : " + updatedField);
				updatedField = 0;
			}
			catch(Exception e)
			{
				// Network, parse and cast errors all end here and are only logged.
				System.Console.WriteLine("Problem with update : " + e.Message);
			}
		}

		static int updatedField;

		public static async Task<string> InitiateCom(string email, string password, List<int> allSubs)
		{
			// Form-encoded body; a null email or password is sent as an empty value.
			var postData = $"email={Uri.EscapeDataString(email ?? "")}&password={Uri.EscapeDataString(password ?? "")}&request={Uri.EscapeDataString(CreateJson(allSubs))}";
			var request = CommonDownload.prepareRequest("POST", "https://update-server.example/squidmobile/update.php", "");

			byte[] bytes = Encoding.UTF8.GetBytes(postData);
			// ContentLength must be set before the request stream is opened.
			request.ContentLength = bytes.Length;

			Stream dataStream = request.GetRequestStream();
			dataStream.Write(bytes, 0, bytes.Length);
			dataStream.Close();

			return await GetResponse(request, dataStream);
		}

		private static async Task<string> GetResponse(HttpWebRequest request, Stream dataStream)
		{
			WebResponse response = await request.GetResponseAsync();

			dataStream = response.GetResponseStream();
			StreamReader reader = new StreamReader(dataStream);

			var resultData = await reader.ReadToEndAsync();
			reader.Close();
			dataStream.Close();
			response.Close();

			return resultData;
		}

		/// <summary>
		/// For subscriptions 3 and 7 and one stored version, this gives
		/// {"subsInfo":[3,7],"tables":[{"name":"display","version":12}]}, indented.
		/// </summary>
		private static string CreateJson(List<int> allSubs)
		{
			StringBuilder sb = new StringBuilder();
			using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartObject();
				writer.WritePropertyName("subsInfo");
				writer.WriteStartArray();
				foreach (var v in allSubs)
				{
					writer.WriteValue(v);
				}
				writer.WriteEndArray();
				writer.WritePropertyName("tables");
				writer.WriteStartArray();

				foreach (var version in UpdateVersion.All)
				{
					writer.WriteStartObject();
					writer.WritePropertyName("name");
					writer.WriteValue(version.TABLE_NAME);
					writer.WritePropertyName("version");
					writer.WriteValue(version.NUMBER_LAST_MOD);
					writer.WriteEndObject();

				}

				writer.WriteEndArray();
				writer.WriteEndObject();

				return sb.ToString();
			}
		}

		private static void GetTables(JArray result)
		{
			bool failed = false;
			foreach (var t in result)
			{
				try
				{
					GetTable(t as JContainer);
				}
				catch (Exception e)
				{
					failed = true;
					System.Console.WriteLine("Problem with update of a table : " + e.Message);
				}
			}
			// The versions stay as stored, so the rows of a table that failed are asked for again.
			if (failed)
			{
				// The reload also drops the version increases made by tables that succeeded in
				// this run.
				ISquidTable<UpdateVersion>.All.Clear();
				ISquidTable<UpdateVersion>.All.AddRange(DBManager.LoadTable<UpdateVersion>());
			}
		}

		private static void GetTable(JContainer table)
		{
			// A missing table property leaves nameToken null and throws, which GetTables records
			// as a failed table.
			var nameToken = table.Select(t => t as JProperty).Where(t => t.Name == "table").FirstOrDefault();
			string name = (nameToken.Value as JValue).Value as string;

			if (JSONMapping.ShouldIgnore(name))
			{
				return;
			}
			var itemsToken = table.Select(t => t as JProperty).Where(t => t.Name == "data").FirstOrDefault();
			if (itemsToken != null)
			{
				GetTableItems(name, itemsToken.Value as JArray);
			}
			// The table is saved even when it has no data array.
			JSONMapping.Save(name);
		}

		private static void GetTableItems(string tableName, JArray items)
		{
			System.Console.WriteLine("Updating " + tableName);
			foreach (var t in items)
			{
				GetItem(tableName, t as JContainer);
			}
		}

		private static void GetItem(string tableName, JContainer item)
		{
			var operationToken = item.Select(t => t as JProperty).Where(t => t.Name == "op").FirstOrDefault();

			var dictToken = item.Select(t => t as JProperty).Where(t => t.Name == "object").FirstOrDefault();

			// Every property value becomes a string; a JSON null becomes a null string.
			Dictionary<string, string> dict = dictToken.Value.Select(t => t as JProperty).ToList().ToDictionary(t => t.Name,
								t => t.Value.Value<string>());

			ProcessItem(tableName, operationToken.Value.Value<string>(), dict);

		}

		private static void ProcessItem(string tableName, string op, Dictionary<string, string> dict)
		{
			// Versions only go up: with 10 stored, an item at 8 leaves 10 and one at 12 raises it
			// to 12. A table with no version row yet gets a new one.
			if (dict.ContainsKey("version"))
			{
				int v = int.Parse(dict["version"]);
				var tableVersion = ISquidTable<UpdateVersion>.All.Where(t => t.TABLE_NAME == tableName).FirstOrDefault();

				if (tableVersion == null)
				{
					tableVersion = new UpdateVersion() { TABLE_NAME = tableName, NUMBER_LAST_MOD = v };
					ISquidTable<UpdateVersion>.All.Add(tableVersion);
				}
				else
				{
					if (v > tableVersion.NUMBER_LAST_MOD)
						tableVersion.NUMBER_LAST_MOD = v;
				}


			}

			// A missing or non-numeric id throws, and the whole table is marked failed.
			int id = int.Parse(dict["id"]);

			JSONMapping.GetProcessMethod(tableName).Invoke(id, op, dict);

			updatedField++;
		}


		public static void UpdateMethod<T>(int id, string op, Dictionary<string, string> data) where T: IWithId, new()
		{
			// The table's list must be loaded before any update for it.
			if (ISquidTable<T>.All == null)
			{
				throw new Exception("You forgot to load table " + typeof(T).Name);
			}

			var instance = ISquidTable<T>.All.Where(t => t.id == id).FirstOrDefault();

			switch (op)
			{
				case "U":
					// Upsert: a new T is added to the list before its fields are set, and its id
					// comes from the item's id key.
					if (instance == null)
					{
						instance = new T();

						ISquidTable<T>.All.Add(instance);
					}
					foreach (string attr in data.Keys)
					{
						// No mapper exists for version, so skipping it avoids a logged failure.
						if (attr != "version")
						{
							JSONMapping.UpdateField(instance, attr, data[attr]);
						}
					}

					break;
				case "D":
					// When no row has this id, nothing is removed; any op other than U and D is
					// ignored.
					ISquidTable<T>.All.Remove(instance);
					break;
			}
		}

		static List<int> GetSubscriptionId()
		{
			// Keeps subscriptions whose FIN is today's local midnight or later.
			return ISquidTable<UserSub>.All.Where(q => q.FIN >= DateTime.Today).Select(t => t.ID_SUB_FK).ToList();
		}
	}
}
