// Builds scene objects in code, as Unity's scene loading would from a scene file: each object with the
// components its scripts look up, each reference field filled with a child object or a blank asset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Creates GameObjects that carry RectTransforms and attaches components to them, along with the
/// companion components and AudioSource that their scripts look up. Each component made this way is
/// recorded. Finish then walks the recorded components and fills the public reference fields that
/// are still empty. A field gets a shared object registered by type, a new child object or
/// component, or a blank asset. Components created while filling are recorded too, and Finish fills
/// them in the same pass. Share and Leave must be called before Finish, because Fill reads both
/// tables.
/// </summary>
public class Builder
{
    // Components the scripts' Awake looks up beside themselves.
    static readonly Dictionary<Type, Type[]> _Companions = new Dictionary<Type, Type[]> {
        { typeof(ButtonUI), new[] { typeof(Button), typeof(Image) } },
        { typeof(CardUI), new[] { typeof(Button), typeof(Image) } },
        { typeof(Critter), new[] { typeof(BoxCollider), typeof(Rigidbody), typeof(Animator) } },
        { typeof(Powerup), new[] { typeof(SphereCollider), typeof(Rigidbody), typeof(MeshFilter), typeof(MeshRenderer) } },
        { typeof(Guide), new[] { typeof(LineRenderer) } },
        { typeof(CameraScaler), new[] { typeof(Camera) } },
    };

    // Objects that references of their type point to, rather than to a new child.
    readonly Dictionary<Type, Object> _shared = new Dictionary<Type, Object>();

    /// <summary>
    /// Keyed by runtime type, so a field matches only when its declared type is exactly that type.
    /// Sharing a second object of the same type replaces the first.
    /// </summary>
    public void Share(Object obj) => _shared[obj.GetType()] = obj;

    // Reference fields that the scene leaves empty.
    readonly Dictionary<object, string[]> _leave = new Dictionary<object, string[]>();

    /// <summary>
    /// A second call for the same target replaces its list rather than adding to it.
    /// </summary>
    public void Leave(object target, params string[] fields) => _leave[target] = fields;

    public static GameObject Node(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) {
            // Passing false keeps the local position, rotation and scale as they are, instead of
            // preserving the world placement.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    // Components made so far; Finish fills the reference fields that the scene left empty.
    readonly List<Component> _made = new List<Component>();

    public T Make<T>(string name, Transform parent = null) where T : Component => (T)Make(typeof(T), name, parent);

    public Component Make(Type type, string name, Transform parent)
    {
        var go = Node(name, parent);
        // Transform types return the node's own RectTransform without adding anything. Such
        // results are neither recorded nor filled by Finish.
        return typeof(Transform).IsAssignableFrom(type) ? go.transform : Add(go, type);
    }

    public void Finish()
    {
        // Indexes rather than enumerates, because Fill can append to _made through Create and
        // Make, which a foreach would reject.
        for (int i = 0; i < _made.Count; i++) {
            Fill(_made[i]);
        }
    }

    // Adds a component with its companions.
    public Component Add(GameObject go, Type type)
    {
        // Only the type and its direct base are looked up, so a Jumper gets Critter's companions.
        // A type two steps below a listed type gets none.
        if (_Companions.TryGetValue(type, out var companions) || _Companions.TryGetValue(type.BaseType, out companions)) {
            foreach (var companion in companions) {
                go.AddComponent(companion);
            }
        }
        // One AudioSource per object, even when several MonoBehaviours are added to it.
        if (typeof(MonoBehaviour).IsAssignableFrom(type) && go.GetComponent<AudioSource>() == null) {
            go.AddComponent<AudioSource>();
        }
        var component = go.AddComponent(type);
        _made.Add(component);
        return component;
    }

    public void Fill(object target)
    {
        var skip = _leave.TryGetValue(target, out var fields) ? fields : new string[0];
        foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
            // Readonly fields are skipped, along with fields declared by Unity or TextMeshPro base
            // classes.
            if (field.IsInitOnly || skip.Contains(field.Name) || field.DeclaringType.Namespace?.StartsWith("UnityEngine") == true || field.DeclaringType.Namespace == "TMPro") {
                continue;
            }
            var value = field.GetValue(target);
            var type = field.FieldType;
            // Unity's truth check makes a destroyed object count as empty, so it is replaced.
            if (value == null || (value is Object o && !o)) {
                // Targets that are not components, such as the game data, get their new objects at
                // the scene root.
                var parent = target is Component c ? c.transform : null;
                field.SetValue(target, Create(type, field.Name, parent));
            }
            else if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute)) && !(value is Object)) {
                Fill(value);
            }
            else if (type.IsArray && type.GetElementType().IsClass && type.GetElementType().IsDefined(typeof(SerializableAttribute))) {
                foreach (var item in (Array)value) {
                    if (item != null) Fill(item);
                }
            }
        }
    }

    object Create(Type type, string name, Transform parent)
    {
        // A shared object takes precedence over every other case.
        if (_shared.TryGetValue(type, out var shared)) {
            return shared;
        }
        if (type == typeof(GameObject)) {
            return Node(name, parent);
        }
        if (typeof(Component).IsAssignableFrom(type)) {
            // Going through Make records the component, so Finish fills its own fields later.
            return Make(type, name, parent);
        }
        if (typeof(Object).IsAssignableFrom(type)) {
            return Asset(type, name);
        }
        if (type.IsArray) {
            var element = type.GetElementType();
            // Arrays of scene objects start empty. Other arrays get eight entries: a null Sprite[]
            // field named icons becomes blank sprites icons0 to icons7, a string array becomes
            // eight empty strings, and any other element type keeps its default values.
            if (typeof(Component).IsAssignableFrom(element) || element == typeof(GameObject)) {
                return Array.CreateInstance(element, 0);
            }
            var array = Array.CreateInstance(element, 8);
            for (int i = 0; i < array.Length; i++) {
                if (typeof(Object).IsAssignableFrom(element)) {
                    array.SetValue(Asset(element, name + i), i);
                }
                else if (element == typeof(string)) {
                    array.SetValue("", i);
                }
            }
            return array;
        }
        if (type == typeof(Gradient) || type == typeof(InputAction)) {
            return Activator.CreateInstance(type);
        }
        // Any other type, such as a string or a plain serializable class, leaves the field null.
        return null;
    }

    // A blank placeholder for missing art: a sprite, mesh, material or sound with no content.
    static Object Asset(Type type, string name)
    {
        var asset = (Object)Activator.CreateInstance(type);
        asset.name = name;
        return asset;
    }
}
