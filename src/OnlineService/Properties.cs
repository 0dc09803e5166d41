/*
 * Keeps string settings in memory and persists them to one file under a root path. Save joins
 * escaped key:value pairs with ';' and writes the text as Base64 of its UTF-8 bytes; Load reverses
 * this and replaces everything in memory. All access goes through one lock. With an empty root
 * path nothing is read or written, so values live only in memory until UpdateRootPath gives a
 * location and Save is called.
 */
using Alphaleonis.Win32.Filesystem;
using BackItUp.NLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BackItUp.OnlineService
{
    public class Properties
    {
        /// <summary>
        /// It is lile: RootPath + _OnlineSerivce_Properties.dat
        /// Under root of backup chain
        /// </summary>
        private string propertyFilePath;
        private string propFileName;
        private string rootPath = string.Empty;
        private object propertiesLocker = new object();
        private IDictionary<string, string> properties = new Dictionary<string, string>();
        public Properties(string rootPath, string propFileName = "OnlineSerivce_Properties.dat")
        {
            this.rootPath = rootPath;
            this.propFileName = propFileName;
            // Load and Save test rootPath itself, so an empty root means they do nothing, whatever
            // this combined path is.
            this.propertyFilePath = Alphaleonis.Win32.Filesystem.Path.Combine(rootPath, propFileName);
            this.Load();
        }

        /// <summary>
        /// Only changes where Save writes. It does not reload, so the current values are carried to
        /// the new location.
        /// </summary>
        public void UpdateRootPath(string rootPath)
        {
            this.rootPath = rootPath;
            this.propertyFilePath = Alphaleonis.Win32.Filesystem.Path.Combine(rootPath, propFileName);
        }

        public void Save()
        {
            lock (propertiesLocker)
            {
                //Won't save when root path is empty
                if (string.IsNullOrEmpty(this.rootPath))
                {
                    return;
                }
                // E.g. {"a":"1","b":"2"} becomes "a:1;b:2" before Base64 encoding. Each key and
                // value is percent-escaped here and unescaped by Load.
                string serialized = string.Join(";", this.properties.Select(prop =>
                {
                    string key = Uri.EscapeDataString(prop.Key);
                    string value = Uri.EscapeDataString(prop.Value);
                    return key + ":" + value;
                }));
                string txt = Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
                try
                {
                    // FileMode.Create truncates an existing file, so the file holds only the
                    // current set.
                    using (StreamWriter writer = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Open(propertyFilePath, System.IO.FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                    {
                        writer.Write(txt);
                    }
                }
                catch (IOException exc)
                {
                    LogHelper.OnlineLogger.Error("Can not save online properties from file " + exc.ToString());
                }
                catch (UnauthorizedAccessException exc)
                {
                    LogHelper.OnlineLogger.Error("Can not save online properties from file " + exc.ToString());
                }
            }
        }

        public void Load()
        {
            lock (propertiesLocker)
            {
                try
                {
                    //Reset propertis before loading
                    this.properties.Clear();
                    if (string.IsNullOrEmpty(this.rootPath))
                    {
                        return;
                    }
                    string text = null;
                    // OpenOrCreate creates an empty file when none exists; the empty text yields
                    // no properties.
                    using (StreamReader reader = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(this.propertyFilePath, System.IO.FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read)))
                    {
                        text = reader.ReadToEnd();
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Text that is not valid Base64 throws FormatException, which is handled
                        // below by clearing all properties.
                        byte[] bytes = Convert.FromBase64String(text);
                        string nameValues = Encoding.UTF8.GetString(bytes);
                        var keyValues = nameValues.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (var kv in keyValues)
                        {
                            // An entry with nothing after ':' splits into one word, and its value
                            // becomes null.
                            var words = kv.Split(":".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                            var key = Uri.UnescapeDataString(words[0]);
                            var value = words.Length > 1 ? Uri.UnescapeDataString(words[1]) : null;
                            // A key listed twice keeps the later value.
                            if (!this.properties.ContainsKey(key))
                            {
                                this.properties.Add(key, value);
                            }
                            else
                            {
                                this.properties[key] = value;
                            }
                        }
                    }
                }
                catch (FormatException exc)
                {
                    // Any read or format failure leaves the set empty rather than partly loaded.
                    this.properties.Clear();
                    LogHelper.OnlineLogger.Error("Can not load online properties from file " + exc.ToString());
                }
                catch (IOException exc)
                {
                    this.properties.Clear();
                    LogHelper.OnlineLogger.Error("Can not load online properties from file " + exc.ToString());
                }
                catch (UnauthorizedAccessException exc)
                {
                    this.properties.Clear();
                    LogHelper.OnlineLogger.Error("Can not load online properties from file " + exc.ToString());
                }
            }
        }

        public void SetProperty(string key, string value)
        {
            // Empty keys and empty values are both rejected, which also keeps empty values out of
            // the saved file.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }
            lock (propertiesLocker)
            {
                if (this.properties.ContainsKey(key))
                {
                    this.properties[key] = value;
                }
                else
                {
                    this.properties.Add(key, value);
                }
            }
        }

        public string LoadProperty(string key)
        {
            lock (propertiesLocker)
            {
                string value = null;
                // Returns null for a missing key; LoadProxyAuthorization relies on this to detect
                // that no public key is stored yet.
                this.properties.TryGetValue(key, out value);
                return value;
            }
        }

        public void RemoveProperty(string key)
        {
            lock (propertiesLocker)
            {
                this.properties.Remove(key);
            }
        }
    }
}
