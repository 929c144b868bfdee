/*
 * Computes the difference between two objects by converting both to JSON objects and walking their
 * properties, and applies such a difference back to an object. A Diff is a tree: me holds new
 * values of scalar properties, diff holds nested Diffs keyed by property name, and robj lists
 * properties that disappeared. Compare returns null when nothing differs; Merge deep-clones the
 * source, applies me, then diff, then robj, and converts the result back to the requested type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TempReportCore.NewCloud
{
    /// <summary>
    /// Null members are left out when serialized, so an unchanged part adds nothing to the JSON
    /// from ToString.
    /// </summary>
    public class Diff
    {
        /// <summary>
        /// me（我自己的属性，key为属性名，value为属性值）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> me { get; set; }
        /// <summary>
        /// diff (子对象的diff)
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Diff> diff { get; set; }
        /// <summary>
        /// 被移除的属性
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> robj { get; set; }

        /// <summary>
        /// Compares obj2 against obj1: removed keys, changed scalars and changed nulls are
        /// collected lazily, so a Diff is created only for the first difference found.
        /// </summary>
        private static Diff Compare(JObject obj1, JObject obj2)
        {
            Diff result = null;
            if (obj1 == null && obj2 == null) { return null; }

            if (obj1 != null && obj2 == null)
            {
                result = new Diff();
                result.me = new Dictionary<string, object>();
                result.me.Add("", obj2);
                return result;
            }

            // A whole replacement is stored under the empty-string key, which _Merge treats as
            // replacing the merged object itself.
            if (obj1 == null && obj2 != null)
            {
                result = new Diff();
                result.me = new Dictionary<string, object>();
                result.me.Add("", obj2);
                return result;
            }

            // Every key of obj1 is searched for in obj2; for obj1 {a:1, b:2} and obj2 {a:1}, robj
            // becomes ["b"].
            foreach (KeyValuePair<string, JToken> kv1 in obj1)
            {
                var found = false;
                foreach (KeyValuePair<string, JToken> kv2 in obj2)
                {
                    if (kv1.Key == kv2.Key) { found = true; }
                }

                if (!found)
                {
                    if (result == null) { result = new Diff(); }
                    if (result.robj == null) { result.robj = new List<string>(); }
                    result.robj.Add(kv1.Key);
                }
            }

            foreach (KeyValuePair<string, JToken> kv1 in obj2)
            {
                JToken vObj2 = kv1.Value;
                JToken vObj1 = obj1[kv1.Key];
                // Scalars are recorded when obj1 lacks the key, holds null, has another token
                // type, or differs by Equals; obj1 {x:1} against obj2 {x:"1"} records me["x"] =
                // "1" because Integer and String differ.
                if (vObj2.Type == JTokenType.Float || vObj2.Type == JTokenType.Integer || vObj2.Type == JTokenType.String || vObj2.Type == JTokenType.Date || vObj2.Type == JTokenType.Boolean)
                {
                    if (vObj1 == null)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                    else if (vObj1.Type == JTokenType.Null)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                    else if (vObj1.Type != vObj2.Type)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                    else if (!vObj1.Equals(vObj2))
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                }
                else if (vObj2.Type == JTokenType.Null)
                {
                    // A null in obj2 is recorded when obj1 lacks the key or holds a non-null value
                    // there.
                    if (vObj1 == null)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                    else if (vObj1.Type != JTokenType.Null && vObj1.Type != JTokenType.Null)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.me == null) { result.me = new Dictionary<string, object>(); }
                        result.me.Add(kv1.Key, vObj2);
                    }
                }
                else if (vObj2.Type == JTokenType.Object)
                {
                    // If obj1's value is missing or not an object, the cast yields null, so the
                    // child Diff carries the whole new object under the empty key.
                    var childDiff = Compare(vObj1 as JObject, vObj2 as JObject);
                    if (childDiff != null)
                    {
                        if (result == null) { result = new Diff(); }
                        if (result.diff == null) { result.diff = new Dictionary<string, Diff>(); }
                        result.diff[kv1.Key] = childDiff;
                    }
                }
                else
                {
                    // Any other token type, including arrays, makes the comparison throw.
                    throw new Exception("Unsupported type " + vObj2.Type.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Both objects are serialized and read back as JObject so their properties can be compared
        /// key by key; a null argument stays null.
        /// </summary>
        public static Diff Compare(object obj1, object obj2)
        {
            JObject a = null;
            if (obj1 != null)
            {
                a = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(obj1));
            }

            JObject b = null;
            if (obj2 != null)
            {
                b = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(obj2));
            }
            return Compare(a, b);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The source is round-tripped through JSON, patched by _Merge, and deserialized into T
        /// again, so the returned object is a new instance.
        /// </summary>
        public static T Merge<T>(T sourceObj, Diff diff)
        {
            var targetObj = _Merge(JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(sourceObj)), diff);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(targetObj));
        }

        /// <summary>
        /// Worked example: source {a:1, b:{c:2}} with me {a:3} and diff {b: me {c:4}} merges to
        /// {a:3, b:{c:4}}.
        /// </summary>
        private static JObject _Merge(JObject source, Diff diff)
        {
            JObject merged = null;
            if (source != null)
                merged = (JObject)source.DeepClone();

            if (diff.me != null)
            {
                foreach (KeyValuePair<string, object> kv in diff.me)
                {
                    if (kv.Key == "")
                    {
                        merged = (JObject)kv.Value;
                    }
                    else
                    {
                        merged[kv.Key] = (JToken)kv.Value;
                    }
                }
            }
            if (diff.diff != null)
            {
                foreach (KeyValuePair<string, Diff> kv in diff.diff)
                {
                    // Each nested Diff is applied to the matching child object, and its result
                    // replaces that child.
                    var newObj = Diff._Merge(merged[kv.Key] as JObject, kv.Value);
                    merged[kv.Key] = newObj;
                }
            }
            if (diff.robj != null)
            {
                foreach (var key in diff.robj)
                {
                    // Removals run last, after any values set for the same keys.
                    merged.Remove(key);
                }
            }
            return merged;
        }

        public static T CloneJson<T>(T source, Type type)
        {
            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }
            // The JSON round trip produces a deep copy of the given runtime type, which is then
            // cast to T.
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), type);
        }

    }
}
