/*
 * A singleton, created on first access, that answers string-keyed queries by calling the function
 * registered for the key, so every query reads the current value. registerQueries fills the table
 * at construction with the display width and height from UnityEngine.Screen. QueryObject returns
 * null for unknown keys, and the typed Query overloads turn that, or a type mismatch, into false
 * with a default or null out value.
 */
using Trinity.Core.Information;
using System;
using Trinity.Core;
using Trinity.Core.Types;
using Trinity.Ads.Types;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Trinity.Core.Information {
    /// <summary>
    /// The information service serves information about the environment as well as a wrapper for certain sdk services
    /// </summary>
    public class InformationService {

        Dictionary<string, Func<object>> informationFunctions;

        static InformationService instance;

        public static InformationService Instance {
            get {
                if (instance == null) {
                    instance = new InformationService();
                }
                return instance;
            }
        }

        public InformationService() {
            registerQueries();
        }

        public object QueryObject(string key) {
            Func<object> func;
            if (informationFunctions.TryGetValue(key, out func)) {
                return func.Invoke();
            }
            return null;
        }

        /// <summary>
        /// The boxed type must match T exactly: display width is a boxed int, so Query&lt;int&gt;
        /// succeeds but Query&lt;long&gt; returns false.
        /// </summary>
        public bool Query<T>(string key, out T rval) where T : struct {
            rval = default(T);
            object query = QueryObject(key);
            if (query != null && query is T) {
                rval = (T)query;
                return true;
            }
            return false;
        }

        public bool Query(string key, out string rval) {
            rval = null;
            object query = QueryObject(key);

            if (query != null && query is string) {
                rval = (query as string);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The delegates run on every query instead of caching, so a resized screen is reported.
        /// </summary>
        void registerQueries() {
            informationFunctions = new Dictionary<string, Func<object>>();

            informationFunctions.Add("hw.display.width", delegate () {
                return UnityEngine.Screen.width;
            });

            informationFunctions.Add("hw.display.height", delegate () {
                return UnityEngine.Screen.height;
            });
        }
    }
}
