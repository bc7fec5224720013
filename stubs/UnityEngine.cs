// Stand-in for the Unity engine: only the members that the plug-in calls, and what a host needs to
// put components on objects and wake them. It is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    // Every object ever created is kept, so FindObjectsOfTypeAll also sees the prefabs.
    internal static readonly List<Object> m_all = new List<Object>();

    public Object()
    {
      m_all.Add(this);
    }
  }

  public class GameObject : Object
  {
    public string name;
    readonly List<Component> m_components = new List<Component>();

    public GameObject(string name)
    {
      this.name = name;
    }

    public T AddComponent<T>() where T : Component, new()
    {
      T component = new T { gameObject = this };
      m_components.Add(component);
      return component;
    }

    /// <summary>
    /// Calls the named method, public or private, on each component that has it, as the engine
    /// calls Awake and Start.
    /// </summary>
    public void SendMessage(string methodName)
    {
      foreach (Component component in m_components)
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
          ?.Invoke(component, null);
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
  }

  public class MonoBehaviour : Component
  {
  }

  public static class Resources
  {
    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
      return Object.m_all.OfType<T>().ToArray();
    }
  }

  public static class Debug
  {
    public static void LogWarning(object message)
    {
      Console.Error.WriteLine(message);
    }
  }

  public static class Mathf
  {
    public static float Clamp01(float value)
    {
      return Clamp(value, 0f, 1f);
    }

    public static float Clamp(float value, float min, float max)
    {
      return value < min ? min : value > max ? max : value;
    }
  }
}
