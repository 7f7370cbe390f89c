using System;
using System.Collections.Generic;
using UnityEngine;

// One instance per type, reached from anywhere with Singleton.Get<T>(); a later instance (the next map's Scene) replaces the earlier.
public class Singleton : MonoBehaviour
{
    private static Dictionary<Type, Singleton> instances = new Dictionary<Type, Singleton>();

    protected virtual void Awake()
    {
        instances[GetType()] = this;
    }

    public static T Get<T>() where T : Singleton
    {
        return instances.TryGetValue(typeof(T), out Singleton instance) ? (T)instance : null;
    }
}
