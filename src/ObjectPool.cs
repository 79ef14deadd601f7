/*
 * Reuses GameObject instances per template prefab. `Allocate` pops an idle instance from the
 * template's stack or instantiates a new one. `Recycle` parks the instance under an inactive root
 * and pushes it back on its template's stack. `objects` remembers every instance the pool ever
 * created and maps it to its template, so `Recycle` can find the right stack. The pool host object
 * is created on first use of `root`, survives level loads, and calls `Sweep` after each load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ObjectPool : MonoBehaviour
{
    /// <summary>
    /// Set only in `Awake`; reach it through `root` so the host is created on demand.
    /// </summary>
    static Transform _root;
    /// <summary>
    /// Template to stack of idle instances currently parked under the root.
    /// </summary>
    static Dictionary<GameObject, Stack<GameObject>> buckets = new Dictionary<GameObject, Stack<GameObject>>();
    /// <summary>
    /// Instance to the template it was made from, for both idle and allocated instances.
    /// </summary>
    static Dictionary<GameObject, GameObject> objects = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// The root is an inactive child, so recycled children parked under it stop running, while
    /// this object stays active to get OnLevelWasLoaded; both survive level loads.
    /// </summary>
    void Awake()
    {
        gameObject.hideFlags = HideFlags.HideInHierarchy;
        DontDestroyOnLoad(gameObject);
        _root = new GameObject("Recycled").transform;
        _root.parent = transform;
        _root.gameObject.SetActive(false);
    }

    void OnLevelWasLoaded()
    {
        Sweep();
    }

    static Transform root
    {
        get
        {
            if (_root == null)
            {   // auto create pool root object
                // Adding the component to a new active GameObject runs its `Awake` at once, so
                // `_root` is assigned before the return below.
                new GameObject("ObjectPool", typeof(ObjectPool));
            }
            return _root;
        }
    }

    static Stack<GameObject> GetBucket(GameObject template)
    {
        // A missing key creates and stores an empty stack, so callers always get a bucket back.
        try
        {
            return buckets[template];
        }
        catch (KeyNotFoundException)
        {
            Stack<GameObject> objs = new Stack<GameObject>();
            buckets[template] = objs;
            return objs;
        }
    }

    static GameObject GetObject(GameObject template)
    {
        Stack<GameObject> bucket = GetBucket(template);
        try
        {
            GameObject ret = bucket.Pop();
            // Moving the instance out from under the inactive root lets it run again.
            ret.transform.parent = null;
            return ret;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    public static void Recycle(GameObject obj)
    {
        // An instance already parked under the root is ignored, so recycling it twice never pushes
        // it twice.
        if (obj.transform.parent == root) return;
        GameObject src;
        try
        {
            src = objects[obj];
        }
        catch (KeyNotFoundException)
        {
            // Only instances created by `Allocate` or `Prefill` can be recycled.
            throw new ArgumentException("Recycling non-pooled object");
        }
        obj.BroadcastMessage("OnPoolRecycle", SendMessageOptions.DontRequireReceiver);
        obj.transform.parent = root;
        GetBucket(src).Push(obj);
    }

    public static void Recycle<T>(T comp) where T: Component
    {
        Recycle(comp.gameObject);
    }

    public static GameObject Allocate(GameObject template)
    {
        GameObject ret = GetObject(template);
        if (ret == null)
        {
            ret = (GameObject)Instantiate(template);
            // Only fresh instances need registering; reused ones are already in `objects`.
            objects[ret] = template;
        }
        // Sent for both reused and fresh instances, so receivers can reset their state here.
        ret.BroadcastMessage("OnPoolAllocate", SendMessageOptions.DontRequireReceiver);
        return ret;
    }

    public static T Allocate<T>(T template) where T: Component
    {
        return Allocate(template.gameObject).GetComponent<T>();
    }

    /// <summary>
    /// 填满指定物品的空闲列表直到达到最大个数，主要用于在游戏一开始就预填充免得运行时卡吧
    /// </summary>
    public static void Prefill(GameObject template, int count)
    {
        Stack<GameObject> bucket = GetBucket(template);
        // Tops the idle stack up to `count` and ignores instances already handed out; a stack
        // already at or above `count` is left as is.
        while (bucket.Count < count)
        {
            GameObject ret = (GameObject)Instantiate(template);
            objects[ret] = template;
            ret.transform.parent = root;
            bucket.Push(ret);
        }
    }

    public static void Prefill<T>(T template, int count) where T: Component
    {
        Prefill(template.gameObject, count);
    }

    public static bool IsPooled(GameObject obj)
    {
        return objects.ContainsKey(obj);
    }

    public static bool IsPooled<T>(T obj) where T: Component
    {
        return IsPooled(obj.gameObject);
    }

    public static bool IsRecycled(GameObject obj)
    {
        return obj.transform.parent == root;
    }
    
    public static bool IsRecycled<T>(T obj) where T: Component
    {
        return IsRecycled(obj.gameObject);
    }

    public static int Count(GameObject template)
    {
        Stack<GameObject> bucket = GetBucket(template);
        return bucket == null ? 0 : bucket.Count;
    }

    public static int Count<T>(T template) where T: Component
    {
        return Count(template.gameObject);
    }

    public static int Count()
    {
        // Total idle instances across all templates.
        return buckets.Select(i => i.Value.Count).Sum();
    }

    /// <summary>
    /// 清理无效的表项
    /// </summary>
    public static void Sweep()
    {
        // `!i.Key` uses Unity's object bool conversion, which is true for destroyed objects. Only
        // the `objects` map is pruned; buckets are not touched.
        GameObject[] invalids = (from i in objects where !i.Key select i.Key).ToArray();
        foreach (GameObject i in invalids)
        {
            objects.Remove(i);
        }
    }
}
