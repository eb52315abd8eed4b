/*
 * Builds the game's scene: one root object per type in RootTypes, whose public fields are filled
 * with other roots, new blank child objects or values read from GameData.xml, and then Awake,
 * OnEnable and Start are sent to the roots. Run turns one command line into a reflected method
 * call, a button click, typed text or a clock advance. Changes compares the scene with the
 * snapshot kept from its previous call and reports the texts that changed and the root-level
 * objects that were shown, hidden or lost, so calling it after each command isolates that
 * command's effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity's part: builds the blank scene with one root object per script, fills the inspector
/// fields (blank child objects, src/GameData.xml), runs the lifecycle, and turns command lines
/// into the calls that taps would make. The start and the tests both build the game with it.
/// </summary>
public class Scene
{
    /// <summary>
    /// The order matters: roots are created, filled and sent each lifecycle message in this order,
    /// and each root's object is named after its type, which is the name Call looks up.
    /// </summary>
    public static readonly Type[] RootTypes =
    {
        typeof(Master), typeof(UIHandler), typeof(Business), typeof(StockMarket), typeof(SaveManager),
        typeof(PlayGamesHandler), typeof(FacebookHandler), typeof(AppsFlyerHandler), typeof(Menu), typeof(PlayingCard)
    };

    readonly List<MonoBehaviour> roots = new List<MonoBehaviour>();
    /// <summary>
    /// The last value reported for each Text; a Text absent here has not been reported yet.
    /// </summary>
    readonly Dictionary<Text, string> shownTexts = new Dictionary<Text, string>();
    /// <summary>
    /// The snapshot from the previous ChangedObjects call, replaced whole each time, with the label
    /// kept so that a destroyed object can still be named.
    /// </summary>
    Dictionary<GameObject, (string label, bool shown)> shownObjects = new Dictionary<GameObject, (string, bool)>();

    public Scene(string saveFolder)
    {
        // The clock and quit flag are reset so that a Scene built after another in the same
        // process starts from zero time and not quitting.
        Time.Reset();
        Application.quitRequested = false;
        XElement gameData = XElement.Load(Path.Combine(AppContext.BaseDirectory, "GameData.xml"));
        // Every root exists before any is filled, so a field can point at a root that comes later
        // in RootTypes.
        foreach (Type type in RootTypes)
            roots.Add((MonoBehaviour)new GameObject(type.Name).AddComponent(type));
        // A root with no element of its name in GameData gets null data: only its object fields
        // are made, and its other fields keep their initial values.
        foreach (MonoBehaviour root in roots)
            Fill(root, gameData.Element(root.name));
        // This is set before the lifecycle, so code run in Awake or Start sees the chosen save
        // folder.
        Application.persistentDataPath = saveFolder;
        // Each message goes to all roots before the next one is sent, so every Awake has run
        // before any OnEnable; the messages reach only the root objects, not their children.
        foreach (string message in new[] { "Awake", "OnEnable", "Start" })
        {
            foreach (MonoBehaviour root in roots)
                root.gameObject.SendMessage(message);
        }
        // This takes the starting snapshot, so the first Changes reports only objects that change
        // later, while every non-empty text is still reported once.
        ChangedObjects();
    }

    public T Get<T>() where T : MonoBehaviour
    {
        // First throws if no root has that type.
        return roots.OfType<T>().First();
    }

    /// <summary>
    /// A root gets the root's component; an object or component a new blank child named after the
    /// field, inactive unless GameData marks it shown="true", filled the same way; an array of those
    /// four; anything else GameData's value.
    /// </summary>
    void Fill(Component component, XElement data)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            // Root types are checked first, so a field of type Master gets the Master root rather
            // than a new child.
            MonoBehaviour root = roots.FirstOrDefault(r => r.GetType() == type);
            XElement value = data?.Element(field.Name);
            if (root != null)
            {
                field.SetValue(component, root);
            }
            else if (IsSceneType(type))
            {
                // For example, a Text field named cashText becomes a child object named cashText
                // that carries a Text, filled from GameData's cashText element if there is one.
                field.SetValue(component, Make(type, field.Name, component.transform, value));
            }
            else if (type.IsArray && IsSceneType(type.GetElementType()))
            {
                // Arrays always get four elements, named after the field with 0 to 3 appended, and
                // get no data, so they start hidden.
                Array array = Array.CreateInstance(type.GetElementType(), 4);
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Make(type.GetElementType(), field.Name + i, component.transform, null), i);
                field.SetValue(component, array);
            }
            else if (value != null)
            {
                // The XML element must be named after the field, because the root attribute tells
                // the serializer which element name to expect.
                var serializer = new XmlSerializer(type, new XmlRootAttribute(field.Name));
                field.SetValue(component, serializer.Deserialize(value.CreateReader()));
            }
        }
    }

    static bool IsSceneType(Type type)
    {
        return type == typeof(GameObject) || type == typeof(Sprite) || typeof(Component).IsAssignableFrom(type);
    }

    UnityEngine.Object Make(Type type, string name, Transform parent, XElement data)
    {
        // A sprite needs no object; a named instance is enough.
        if (type == typeof(Sprite))
            return new Sprite { name = name };
        var child = new GameObject(name);
        child.transform.parent = parent;
        // A missing data element or a missing shown attribute leaves the child inactive.
        child.SetActive((bool?)data?.Attribute("shown") ?? false);
        if (type == typeof(GameObject))
            return child;
        // Every object already has a Transform, so a Transform field gets that one instead of a
        // new component.
        if (typeof(Transform).IsAssignableFrom(type))
            return child.transform;
        Component component = child.AddComponent(type);
        // The fill is recursive, so the component's own object fields become grandchildren under
        // this child.
        Fill(component, data);
        return component;
    }

    /// <summary>
    /// One command: "Class.Method arg1, arg2", "click NAME", "type NAME TEXT" or "wait SECONDS".
    /// </summary>
    public void Run(string line)
    {
        // The line is split at the first space only: "type bankInput 1,000" gives the command
        // "type" and the rest "bankInput 1,000".
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        try
        {
            switch (words[0])
            {
                case "":
                    break;
                case "wait":
                    // The number is parsed with the invariant culture, so a fraction is written as
                    // "0.5".
                    Time.Advance(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    Find<Button>(rest).onClick.Invoke();
                    break;
                case "type":
                    string[] field = rest.Split(' ', 2);
                    // The first word is the field's name and the rest is the text; a name alone
                    // sets the text to empty.
                    Find<InputField>(field[0]).text = field.Length > 1 ? field[1] : string.Empty;
                    break;
                default:
                    Call(words[0], rest);
                    break;
            }
        }
        catch (TargetInvocationException e)
        {
            // As a button's call: logged, and play goes on.
            Debug.LogException(e.InnerException);
        }
        catch (Exception e)
        {
            // Bad input, such as an unknown name, an unparsable number or an argument that cannot
            // convert, is reported here, and the loop goes on.
            Console.Error.WriteLine("Cannot run \"" + line + "\": " + e.Message);
        }
    }

    void Call(string target, string arguments)
    {
        // Only the first part picks the root, and only the last part picks the method.
        string[] names = target.Split('.');
        MonoBehaviour root = roots.FirstOrDefault(r => r.name == names[0])
            ?? throw new InvalidOperationException("no such object");
        if (target == "Master.AddCashFromPurchase")
            throw new InvalidOperationException("purchases come only from the store, which does not run here");
        // Arguments are split on commas, so no single argument can hold a comma; with no text, the
        // call takes no parameters.
        string[] args = arguments.Length == 0 ? new string[0] : arguments.Split(',').Select(a => a.Trim()).ToArray();
        // The first public method with that name and the same number of parameters is used, so
        // overloads with equal counts cannot be told apart.
        MethodInfo method = root.GetType().GetMethods()
            .FirstOrDefault(m => m.Name == names.Last() && m.GetParameters().Length == args.Length)
            ?? throw new InvalidOperationException("no such method");
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            // Enums are read by member name, and other types by invariant conversion:
            // "StockMarket.BuyStock 2" passes the int 2.
            values[i] = type.IsEnum ? Enum.Parse(type, args[i]) : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
        }
        // An exception inside the method comes back wrapped in TargetInvocationException, which
        // Run unwraps and logs.
        method.Invoke(root, values);
    }

    public T Find<T>(string name) where T : Component
    {
        // The search is depth-first in AllObjects order and takes the first object of that name
        // that carries a T, so a name shared by a text and a button still finds the one of the
        // right kind.
        return AllObjects().Where(o => o.name == name).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null)
            ?? throw new InvalidOperationException("no " + typeof(T).Name + " named " + name);
    }

    IEnumerable<GameObject> AllObjects()
    {
        // Roots are pushed in reverse and children last to first, so popping visits the roots in
        // RootTypes order and each object before its children, with siblings in order.
        var stack = new Stack<Transform>(roots.Select(r => r.transform).Reverse());
        while (stack.Count > 0)
        {
            Transform transform = stack.Pop();
            yield return transform.gameObject;
            for (int i = transform.childCount - 1; i >= 0; i--)
                stack.Push(transform.GetChild(i));
        }
    }

    /// <summary>
    /// What changed since the last call: every text, as "parent/name: value", then every root object
    /// or child of one that was shown, hidden or destroyed.
    /// </summary>
    public List<string> Changes()
    {
        return ChangedTexts().Concat(ChangedObjects()).ToList();
    }

    List<string> ChangedTexts()
    {
        var changed = new List<string>();
        foreach (GameObject gameObject in AllObjects())
        {
            Text text = gameObject.GetComponent<Text>();
            if (text == null)
                continue;
            bool seen = shownTexts.TryGetValue(text, out string shown);
            // A Text seen for the first time is reported only if it holds something; after that,
            // any change counts, including a change to empty.
            if (seen ? shown == text.text : text.text.Length == 0)
                continue;
            shownTexts[text] = text.text;
            // Newlines become " | " so that each change prints on one line: "$5.00/hr" and "Exp:
            // 0" on two lines print as "$5.00/hr | Exp: 0".
            changed.Add(text.transform.parent.name + "/" + text.name + ": " + text.text.Replace("\n", " | "));
        }
        return changed;
    }

    /// <summary>
    /// As "parent/name: shown", "hidden" or "gone"; a new copy counts once it is shown.
    /// </summary>
    List<string> ChangedObjects()
    {
        var objects = new Dictionary<GameObject, (string label, bool shown)>();
        foreach (Transform root in roots.Select(r => r.transform))
        {
            // Only roots and their direct children are tracked, by activeSelf; deeper objects,
            // such as a listing's texts, show up through ChangedTexts instead.
            objects[root.gameObject] = (root.name, root.gameObject.activeSelf);
            for (int i = 0; i < root.childCount; i++)
            {
                GameObject child = root.GetChild(i).gameObject;
                objects[child] = (root.name + "/" + child.name, child.activeSelf);
            }
        }
        var changed = new List<string>();
        foreach (var pair in objects)
        {
            bool seen = shownObjects.TryGetValue(pair.Key, out var before);
            // An object missing from the last snapshot is reported only when shown, so a hidden
            // copy stays silent until it is switched on.
            if (seen ? before.shown != pair.Value.shown : pair.Value.shown)
                changed.Add(pair.Value.label + (pair.Value.shown ? ": shown" : ": hidden"));
        }
        // Anything in the last snapshot that is no longer a root or a root's child counts as gone,
        // whether it was destroyed or moved deeper.
        changed.AddRange(shownObjects.Where(pair => !objects.ContainsKey(pair.Key)).Select(pair => pair.Value.label + ": gone"));
        shownObjects = objects;
        return changed;
    }
}
