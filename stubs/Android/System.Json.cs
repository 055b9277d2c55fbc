// Stand-in for System.Json (JsonValue, JsonObject, JsonType): real JSON reading and writing,
// handed on to System.Text.Json, with the members that UserHelper uses.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using Nodes = System.Text.Json.Nodes;

namespace System.Json
{
    public enum JsonType { String, Number, Object, Array, Boolean }

    public class JsonValue
    {
        internal readonly Nodes.JsonNode Node;

        internal JsonValue(Nodes.JsonNode node) { Node = node; }

        public virtual JsonType JsonType => Node.GetValueKind() switch
        {
            JsonValueKind.String => JsonType.String,
            JsonValueKind.Number => JsonType.Number,
            JsonValueKind.Object => JsonType.Object,
            JsonValueKind.Array => JsonType.Array,
            _ => JsonType.Boolean
        };

        public virtual JsonValue this[string key] => Node is Nodes.JsonObject o && o.TryGetPropertyValue(key, out var value)
            ? Wrap(value)
            : throw new KeyNotFoundException(key);

        public virtual bool ContainsKey(string key) => Node is Nodes.JsonObject o && o.ContainsKey(key);

        public static JsonValue Parse(string jsonString) => Wrap(Nodes.JsonNode.Parse(jsonString));

        static JsonValue Wrap(Nodes.JsonNode node) => node is Nodes.JsonObject o ? new JsonObject(o) : node == null ? null : new JsonValue(node);

        public override string ToString() => Node.ToJsonString();

        public static implicit operator JsonValue(string value) => value == null ? null : new JsonValue(Nodes.JsonValue.Create(value));
        public static implicit operator JsonValue(int value) => new JsonValue(Nodes.JsonValue.Create(value));
        public static implicit operator JsonValue(bool value) => new JsonValue(Nodes.JsonValue.Create(value));
        public static explicit operator string(JsonValue value) => value?.Node.GetValue<string>();
        public static explicit operator int(JsonValue value) => value.Node.GetValue<int>();
        public static explicit operator bool(JsonValue value) => value.Node.GetValue<bool>();
    }

    public class JsonObject : JsonValue, IEnumerable
    {
        public JsonObject() : base(new Nodes.JsonObject()) { }

        internal JsonObject(Nodes.JsonObject node) : base(node) { }

        Nodes.JsonObject Object => (Nodes.JsonObject)Node;

        public new JsonValue this[string key]
        {
            get => base[key];
            set => Object[key] = value?.Node;
        }

        public void Add(string key, JsonValue value) => Object.Add(key, value?.Node);

        /// <summary>
        /// Enumeration yields System.Text.Json's string and JsonNode pairs here, not the string and
        /// JsonValue pairs of System.Json's JsonObject.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => Object.GetEnumerator();
    }
}
