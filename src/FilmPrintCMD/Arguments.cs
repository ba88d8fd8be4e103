/*
 * Turns command-line tokens into a map from uppercase key to value. A token starting with '/', or
 * with '-' and containing no comma, opens a new key with an empty value. Any other token becomes
 * the value of the latest key and overwrites any earlier value. Tokens before the first switch go
 * under the empty key, which holds the command name.
 */
using System;
using System.Collections.Generic;

namespace FilmPrintCMD
{
    public class Arguments
    {
        Dictionary<string, string> Parameters;
        public Arguments()
        {
            Parameters = new Dictionary<string, string>();
        }
        /// <summary>
        /// An absent key reads as null, so callers can tell a missing switch (null) from a switch
        /// given without a value (empty string).
        /// </summary>
        public string this [string key] {
            get {
                if(!Parameters.ContainsKey(key))
                    return null;
                return Parameters[key];
            }
            set {
                if (Parameters.ContainsKey(key))
                    Parameters[key] = value;
                else
                    Parameters.Add(key, value);
            }
        }
        public int Parse(params string[] args)
        {
            string key = string.Empty;
            Parameters.Clear();
            foreach (string s in args)
            {
                // Because of the comma test, a token such as "-5,3" is stored as a value and does
                // not open a key.
                if (s.Length>0 && (s[0] == '/' || (s[0] == '-' && !s.Contains(","))))
                {
                    key = s.Substring(1).ToUpper();
                    this[key] = string.Empty;
                }
                else
                {
                    this[key] = s;
                }
            }
            return Parameters.Count;
        }
        public bool AllowKeys(params string[] Allows)
        {
            foreach(string key in Parameters.Keys)
            {
                if(Array.IndexOf(Allows, key) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
