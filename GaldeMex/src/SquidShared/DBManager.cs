/*
 * Stores settings objects and in-memory tables as JSON, one file per type, with every read and
 * write serialized by one shared lock. Items are loaded, or created with defaults and saved at
 * once. Tables load as lists, which are empty when no file exists. Tables are saved from
 * ISquidTable's shared All list, so SaveTable writes whatever that list holds at that moment.
 */
using System.Collections.Generic;
using System.IO;
using GaldeMex;
using Newtonsoft.Json;

namespace SquidShared
{
    // Keeps each item and each table whole as JSON in <Personal>/db/<TypeName>.json.
    public static class DBManager
    {
        static readonly object fileLock = new object();

        static string FileOf<T>()
        {
            // Creates the db folder if needed on every call, so reads and writes never fail for
            // want of the folder.
            return Path.Combine(Directory.CreateDirectory(Path.Combine(Constants.GribPath, "db")).FullName, typeof(T).Name + ".json");
        }

        static TData Read<T, TData>() where TData : class
        {
            string file = FileOf<T>();
            lock (fileLock)
                return File.Exists(file) ? JsonConvert.DeserializeObject<TData>(File.ReadAllText(file), Constants.jsonSettings) : null;
        }

        static void Write<T>(object data)
        {
            string file = FileOf<T>();
            lock (fileLock)
            {
                // A save lands whole or leaves the previous content: written beside the table, then moved over it.
                File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(data, Constants.jsonSettings));
                File.Move(file + ".tmp", file, true);
            }
        }

        public static T LoadItem<T>() where T : class, new()
        {
            // A missing file yields a new item with defaults that is written at once, so the next
            // load finds it.
            return Read<T, T>() ?? ResetItem<T>();
        }

        public static void SaveItem<T>(T item)
        {
            Write<T>(item);
        }

        public static T ResetItem<T>() where T : new()
        {
            T item = new T();
            (item as IWithDefaults)?.InitDefaults();
            SaveItem(item);
            return item;
        }

        public static List<T> LoadTable<T>()
        {
            return Read<T, List<T>>() ?? new List<T>();
        }

        public static void SaveTable<T>() where T : IWithId
        {
            Write<T>(ISquidTable<T>.All);
        }

        public static void ResetTable<T>() where T : IWithId
        {
            // Clears the shared list in place, so code holding a reference to All sees the empty
            // table.
            ISquidTable<T>.All.Clear();
            SaveTable<T>();
        }
    }
}
