// A plain stand-in for the game's server: its data files and the helpers that build JSTP values.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using JSTP.Types;

namespace GameServer
{
    public class Item
    {
        public string Name;
        public int BodyPart, Level, Skill, Value, Price, Character;
        public bool Default, HasMirror;
    }

    public class Question
    {
        public string id, category, text;
        public string[] answers;
        public double answer, lat, lon;
    }

    /// <summary>The files in the data folder: those the client downloads, the questions and the server's own numbers.</summary>
    public class Data
    {
        public static readonly string[] Categories = { "history", "geography", "art", "sport", "science" };
        public static readonly string[] ClientFiles = { "items.json", "achievements.json", "additionalnumbers.json", "voices.json", "enBadWords.txt", "ruBadWords.txt", "uaBadWords.txt" };

        readonly string _dir;
        public readonly Dictionary<string, Item> Items;
        public readonly JsonElement Achievements, Config;
        public readonly Dictionary<string, int> Numbers;
        public readonly Dictionary<string, Question[]> Questions;

        public Data(string dir)
        {
            _dir = dir;
            var options = new JsonSerializerOptions { IncludeFields = true };
            Items = JsonSerializer.Deserialize<Dictionary<string, Item[]>>(Read("items.json"), options)["Items"].ToDictionary(i => i.Name);
            Achievements = JsonDocument.Parse(Read("achievements.json")).RootElement.GetProperty("Achievements");
            Numbers = JsonSerializer.Deserialize<Dictionary<string, int>>(Read("additionalnumbers.json"));
            Questions = JsonSerializer.Deserialize<Dictionary<string, Question[]>>(Read("questions.json"), options);
            Config = JsonDocument.Parse(Read("server.json")).RootElement;
        }

        public string Path(string file)
        {
            return System.IO.Path.Combine(_dir, file);
        }

        public string Read(string file)
        {
            return File.ReadAllText(Path(file));
        }

        public int Number(string name)
        {
            return Numbers.TryGetValue(name, out var n) ? n : 0;
        }

        public int Milestone(int achievement, int star)
        {
            return Achievements[achievement].GetProperty("Stars")[star].GetProperty("Milestone").GetInt32();
        }

        public int StarReward(int achievement, int star)
        {
            return Achievements[achievement].GetProperty("Stars")[star].GetProperty("Reward").GetInt32();
        }

        public JsonElement Setting(string name)
        {
            return Config.GetProperty(name);
        }
    }

    public static class Js
    {
        public static JSNumber N(double v) { return new JSNumber(v); }
        public static JSString S(string v) { return v == null ? null : new JSString(v); }
        public static JSBool B(bool v) { return new JSBool(v); }
        public static JSArray A(params JSValue[] v) { return new JSArray(v); }
        public static JSArray Ints(IEnumerable<int> v) { return new JSArray(v.Select(i => (JSValue)N(i)).ToArray()); }
        public static JSArray Strs(IEnumerable<string> v) { return new JSArray(v.Select(S).ToArray()); }

        public static JSObject O(params (string Key, JSValue Value)[] pairs)
        {
            var o = new JSObject();
            foreach (var p in pairs)
                o[p.Key] = p.Value;
            return o;
        }

        /// <summary>A JSON value from a data file as a JSTP value.</summary>
        public static JSValue From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return O(e.EnumerateObject().Select(p => (p.Name, From(p.Value))).ToArray());
                case JsonValueKind.Array: return new JSArray(e.EnumerateArray().Select(From).ToArray());
                case JsonValueKind.String: return S(e.GetString());
                case JsonValueKind.Number: return N(e.GetDouble());
                case JsonValueKind.True: return B(true);
                case JsonValueKind.False: return B(false);
                default: return null;
            }
        }
    }
}
