/*
 * Keeps a string-keyed dictionary in a single JSON file whose path is fixed at construction. Get
 * reads and deserializes the whole file on each call, and Set serializes the whole dictionary and
 * overwrites the file, so callers read, modify and write back the full map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.EA.BL.Sales.ports;
using Newtonsoft.Json;

namespace DG.EA.BL.Sales.Services
{
    public class JsonDataStore<U> : IDictionaryDataStore<string, U>
    {
        public JsonDataStore(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// Any read or parse failure is logged to the console; a missing file yields an empty
        /// dictionary, while any other failure is rethrown to the caller.
        /// </summary>
        public IDictionary<string, U> Get()
        {
            try
            {
                using (var readStream = new StreamReader(_Path))
                {
                    var json = readStream.ReadToEnd();
                    // JsonConvert returns null for empty JSON text, so Get can return null as well
                    // as a populated dictionary.
                    return JsonConvert.DeserializeObject<Dictionary<string, U>>(json);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Data store could not be loaded: " + _Path + " | " + e.Message);
                if (!(e is FileNotFoundException || e is DirectoryNotFoundException))
                    throw;
                return new Dictionary<string, U>();
            }
        }

        public void Set(IDictionary<string, U> data)
        {
            try
            {
                var json = JsonConvert.SerializeObject(data);
                // A StreamWriter opened on a path replaces any existing content. Write failures
                // are only logged: Set returns normally and the caller is not told that nothing
                // was saved.
                using (var writeStream = new StreamWriter(_Path))
                {
                    writeStream.WriteLine(json);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Data store could not be written: " + _Path + " | " + e.Message);
            }

        }

        private string _Path { get; }

    }
}
