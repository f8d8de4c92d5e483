// Part of the stand-in for Unity's engine: Resources.Load. It reads the folder Resources/ at the
// repository root (found by walking up from the current directory and from the program's folder to
// a folder holding both Resources/ and stubs/), unless the host set Engine.ResourcesPath. One file
// per path: "path.txt" starting with the line "#layout" is a prefab layout (below), built into a
// GameObject hierarchy that is a prefab: outside the world (never awoken or updated, not found by
// Find/FindObjectOfType), the same object for the same path; "path.png" is a Texture2D (size from
// the PNG header); "path.wav" an AudioClip (length from the WAV header); any other "path.txt" a
// TextAsset. A missing path gives null. Loaded assets are cached per path.
//
// PREFAB LAYOUT FORMAT
//   #layout                       first line
//   # comment                     comment lines and blank lines are ignored
//   object NAME                   opens an object (NAME is the rest of the line); the first is the root
//     layer N                     lines indented one level (2 spaces) deeper belong to the object
//     tag T
//     active true|false           objects are active unless "active false"
//     position x y z              local position
//     euler x y z                 local rotation as Euler angles
//     scale x y z                 local scale
//     component TYPE              adds a component (full or simple type name: game types, UnityEngine.*,
//       member value              UnityEngine.UI.Text); lines one level deeper set its fields (any
//                                 access) or settable properties by name
//     object CHILD                a child object, and so on
// Values are read by the member's type: bool true|false; numbers in invariant culture; string = the
// rest of the line ("..." keeps spaces, "" is empty, \n is a newline); enums by name (flags joined
// with |); Vector2/3/4, Quaternion (as Euler angles), Color (3 or 4 numbers), Rect as numbers
// separated by spaces; Bounds as "cx cy cz sx sy sz"; LayerMask as a number; Mesh as "box sx sy sz"
// (bounds centred, of that size); object references as "@path" (an object of this layout by its path
// from the root, "@." the root; the GameObject, its Transform or its component of the member's type),
// "res:Path" (Resources.Load(Path); for a component-typed member that prefab's component) or "null";
// arrays and List<T> as elements separated by " ; ". References resolve after the whole layout is
// built. Components are added without messages, honouring [RequireComponent] (a later "component"
// line for a type added that way configures the one already added). Errors name the file and line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => ResourceLoader.Load(path);
        public static T Load<T>(string path) where T : Object => ResourceLoader.Load(path) as T;
    }

    internal static class ResourceLoader
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string foundRoot;

        internal static void Clear()
        {
            foreach (Object o in cache.Values)
                if (o is GameObject g) Engine.MarkDestroyed(g);
                else if (!(o is null)) o.destroyed = true;
            cache.Clear();
            foundRoot = null;
        }

        static string Root()
        {
            if (Engine.ResourcesPath != null) return Engine.ResourcesPath;
            if (foundRoot != null) return foundRoot;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && Directory.Exists(Path.Combine(d.FullName, "stubs")))
                        return foundRoot = Path.Combine(d.FullName, "Resources");
            return null;
        }

        internal static Object Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            string root = Root();
            if (root == null) return null;
            string key = root + "|" + path;
            if (cache.TryGetValue(key, out Object cached) && Object.Alive(cached)) return cached;
            Object result;
            string file = FindFile(root, path + ".txt");
            if (file != null)
            {
                string[] lines = File.ReadAllLines(file);
                if (lines.Length > 0 && lines[0].Trim().TrimStart('\uFEFF') == "#layout")
                {
                    try { return Layout.Build(file, lines, prefab => cache[key] = prefab); }
                    catch { cache.Remove(key); throw; }
                }
                result = new TextAsset(File.ReadAllText(file));
            }
            else if ((file = FindFile(root, path + ".png")) != null) result = ReadPng(file);
            else if ((file = FindFile(root, path + ".wav")) != null) result = ReadWav(file);
            else return null;
            result.name = path.Substring(path.LastIndexOf('/') + 1);
            cache[key] = result;
            return result;
        }

        // The file at that relative path, matching names without regard to case if need be.
        static string FindFile(string root, string relative)
        {
            string exact = Path.Combine(root, relative);
            if (File.Exists(exact)) return exact;
            string at = root;
            string[] parts = relative.Split('/');
            for (int i = 0; i < parts.Length && at != null; i++)
            {
                if (!Directory.Exists(at)) return null;
                var entries = i == parts.Length - 1 ? Directory.EnumerateFiles(at) : Directory.EnumerateDirectories(at);
                at = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
            }
            return at;
        }

        static Texture2D ReadPng(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            int Int(int at) => b.Length >= at + 4 ? b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3] : 0;
            return new Texture2D(Int(16), Int(20));
        }

        static AudioClip ReadWav(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            int byteRate = 0;
            long dataSize = 0;
            for (int at = 12; at + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, at, 4);
                int size = BitConverter.ToInt32(b, at + 4);
                if (id == "fmt " && at + 20 <= b.Length) byteRate = BitConverter.ToInt32(b, at + 16);
                if (id == "dataSize") dataSize = Math.Min(size, b.Length - at - 8);
                if (size < 0) break;
                at += 8 + size + (size & 1);
            }
            return new AudioClip { length = byteRate > 0 ? (float)dataSize / byteRate : 0f };
        }
    }

    internal static class Layout
    {
        sealed class LayoutException : FormatException
        {
            public LayoutException(string message, Exception inner = null) : base(message, inner) { }
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static bool assembliesLoaded;
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Build(string file, string[] lines, Action<GameObject> built)
        {
            var stack = new List<(int level, GameObject go, Component comp)>();
            var deferred = new List<(int line, Action set)>();
            var autoAdded = new List<Component>();
            GameObject root = null;
            int lineNo = 0;
            Engine.prefabDepth++;
            try
            {
                for (int i = 1; i < lines.Length; i++)
                {
                    lineNo = i + 1;
                    string raw = lines[i].TrimEnd('\r', ' ', '\t');
                    string body = raw.TrimStart(' ');
                    if (body.Length == 0 || body.StartsWith("#")) continue;
                    int spaces = raw.Length - body.Length;
                    if (body[0] == '\t' || spaces % 2 != 0) throw new FormatException("indentation must be 2 spaces per level");
                    int level = spaces / 2;
                    int sp = body.IndexOf(' ');
                    string key = sp < 0 ? body : body.Substring(0, sp), rest = sp < 0 ? "" : body.Substring(sp + 1).Trim();
                    while (stack.Count > 0 && stack[stack.Count - 1].level >= level) stack.RemoveAt(stack.Count - 1);
                    if (stack.Count == 0)
                    {
                        if (level != 0 || key != "object" || root != null) throw new FormatException("expected one root line 'object NAME' at the top level");
                        root = new GameObject(rest);
                        stack.Add((0, root, null));
                        continue;
                    }
                    var top = stack[stack.Count - 1];
                    if (level != top.level + 1) throw new FormatException("unexpected indentation");
                    if (top.comp != null)
                    {
                        SetMember(top.comp, key, rest, lineNo);
                        continue;
                    }
                    GameObject go = top.go;
                    switch (key)
                    {
                        case "object":
                            var child = new GameObject(rest);
                            child.transform.SetParent(go.transform, false);
                            stack.Add((level, child, null));
                            break;
                        case "layer": go.layer = int.Parse(rest, CultureInfo.InvariantCulture); break;
                        case "tag": go.tag = rest; break;
                        case "active": go.activeSelfField = (bool)Parse(typeof(bool), rest); break;
                        case "position": go.transform.localPosition = (Vector3)Parse(typeof(Vector3), rest); break;
                        case "euler": go.transform.localRotation = (Quaternion)Parse(typeof(Quaternion), rest); break;
                        case "scale": go.transform.localScale = (Vector3)Parse(typeof(Vector3), rest); break;
                        case "component":
                            Type type = FindType(rest) ?? throw new FormatException("unknown component type '" + rest + "'");
                            Component c = type == typeof(Transform) ? go.transform : autoAdded.FirstOrDefault(x => x.go == go && x.GetType() == type);
                            if (c != null) autoAdded.Remove(c);
                            else
                            {
                                var before = go.components.ToList();
                                c = go.AddComponent(type);
                                autoAdded.AddRange(go.components.Where(x => x != c && !before.Contains(x)));
                            }
                            stack.Add((level, go, c));
                            break;
                        default: throw new FormatException("unknown line '" + key + "'");
                    }
                }
                lineNo = 0;
                if (root == null) throw new FormatException("no 'object' line");
                built(root);
                foreach (var (line, set) in deferred)
                {
                    lineNo = line;
                    set();
                }
                return root;
            }
            catch (Exception e)
            {
                if (root != null) Engine.MarkDestroyed(root);
                if (e is LayoutException) throw;
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                throw new LayoutException(file + ":" + (lineNo > 0 ? lineNo + ": " : " ") + e.Message, e);
            }
            finally { Engine.prefabDepth--; }

            void SetMember(Component comp, string member, string value, int line)
            {
                FieldInfo f = null;
                PropertyInfo p = null;
                for (Type t = comp.GetType(); t != null && f == null && p == null; t = t.BaseType)
                {
                    f = t.GetField(member, Members);
                    p = f == null ? t.GetProperties(Members).FirstOrDefault(x => x.Name == member && x.SetMethod != null && x.GetIndexParameters().Length == 0) : null;
                }
                if (f == null && p == null) throw new FormatException(comp.GetType().Name + " has no settable member '" + member + "'");
                Type mt = f?.FieldType ?? p.PropertyType;
                void Set()
                {
                    object v = Parse(mt, value);
                    if (f != null) f.SetValue(comp, v); else p.SetValue(comp, v);
                }
                Type elem = Element(mt) ?? mt;
                if (typeof(Object).IsAssignableFrom(elem)) deferred.Add((line, Set)); else Set();
            }

            object Parse(Type t, string s)
            {
                if (t == typeof(string)) return Unquote(s);
                Type elem = Element(t);
                if (elem != null)
                {
                    string[] parts = s.Trim().Length == 0 ? new string[0] : s.Split(" ; ");
                    IList list = t.IsArray ? Array.CreateInstance(elem, parts.Length) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        object v = Parse(elem, parts[i].Trim());
                        if (t.IsArray) list[i] = v; else list.Add(v);
                    }
                    return list;
                }
                if (t == typeof(bool)) return s == "true" ? true : s == "false" ? false : throw new FormatException("expected true or false, not '" + s + "'");
                if (t.IsEnum)
                {
                    long bits = 0;
                    foreach (string n in s.Split('|')) bits |= Convert.ToInt64(Enum.Parse(t, n.Trim()));
                    return Enum.ToObject(t, bits);
                }
                if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                if (t == typeof(LayerMask)) return (LayerMask)int.Parse(s, CultureInfo.InvariantCulture);
                if (t == typeof(Vector2)) { float[] n = Numbers(s, 2); return new Vector2(n[0], n[1]); }
                if (t == typeof(Vector3)) { float[] n = Numbers(s, 3); return new Vector3(n[0], n[1], n[2]); }
                if (t == typeof(Vector4)) { float[] n = Numbers(s, 4); return new Vector4(n[0], n[1], n[2], n[3]); }
                if (t == typeof(Quaternion)) { float[] n = Numbers(s, 3); return Quaternion.Euler(n[0], n[1], n[2]); }
                if (t == typeof(Color)) { float[] n = Numbers(s, 3, 4); return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f); }
                if (t == typeof(Rect)) { float[] n = Numbers(s, 4); return new Rect(n[0], n[1], n[2], n[3]); }
                if (t == typeof(Bounds)) { float[] n = Numbers(s, 6); return new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5])); }
                if (typeof(Object).IsAssignableFrom(t)) return Reference(t, s);
                throw new FormatException("values of type " + t.Name + " cannot be given in a layout");
            }

            object Reference(Type t, string s)
            {
                if (s == "null") return null;
                if (s.StartsWith("@"))
                {
                    string path = s.Substring(1);
                    Transform found = path == "." ? root.transform : root.transform.Find(path);
                    if (found == null && path.StartsWith(root.name + "/")) found = root.transform.Find(path.Substring(root.name.Length + 1));
                    if (found == null) throw new FormatException("no object '" + path + "' in this layout");
                    return Pick(found.gameObject, t, s);
                }
                if (s.StartsWith("res:"))
                {
                    Object o = Resources.Load(s.Substring(4));
                    if (o == null) throw new FormatException("no resource '" + s.Substring(4) + "'");
                    if (t.IsInstanceOfType(o)) return o;
                    if (o is GameObject g) return Pick(g, t, s);
                    throw new FormatException("'" + s + "' is a " + o.GetType().Name + ", not a " + t.Name);
                }
                if (t == typeof(Mesh) && s.StartsWith("box "))
                {
                    float[] n = Numbers(s.Substring(4), 3);
                    return new Mesh { name = "box", bounds = new Bounds(Vector3.zero, new Vector3(n[0], n[1], n[2])) };
                }
                throw new FormatException("expected @path, res:Path or null for a " + t.Name + ", not '" + s + "'");
            }
        }

        static object Pick(GameObject g, Type t, string s)
        {
            if (t == typeof(GameObject) || t == typeof(Object)) return g;
            Component c = typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : null;
            return c ?? throw new FormatException("'" + s + "' has no " + t.Name);
        }

        static Type Element(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static float[] Numbers(string s, params int[] counts)
        {
            float[] n = s.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => float.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            if (!counts.Contains(n.Length)) throw new FormatException("expected " + string.Join(" or ", counts) + " numbers, not '" + s + "'");
            return n;
        }

        static string Unquote(string s)
        {
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length && "nt\"\\".IndexOf(s[i + 1]) >= 0)
                {
                    char e = s[++i];
                    sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // A component type by full or simple name among the assemblies that build on this one.
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            t = Search(name);
            if (t == null && !assembliesLoaded)
            {
                assembliesLoaded = true;
                var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
                foreach (string dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        AssemblyName n = AssemblyName.GetAssemblyName(dll);
                        if (!n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && loaded.Add(n.Name)) Assembly.Load(n);
                    }
                    catch (Exception) { }
                }
                t = Search(name);
            }
            if (t != null) types[name] = t;
            return t;
        }

        static Type Search(string name)
        {
            Assembly engine = typeof(Object).Assembly;
            List<Type> found = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name)))
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
                })
                .Where(x => typeof(Component).IsAssignableFrom(x) && !x.IsAbstract && (x.FullName == name || x.Name == name))
                .Distinct().ToList();
            return found.FirstOrDefault(x => x.FullName == name) ?? (found.Count == 1 ? found[0] : null)
                ?? found.FirstOrDefault(x => x.Namespace == null) ?? found.FirstOrDefault(x => x.Namespace == "UnityEngine");
        }
    }
}
