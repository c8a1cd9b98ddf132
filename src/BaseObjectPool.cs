/*
 * Keeps a stack of reusable Unity objects so callers take one with pop and hand it back with push
 * instead of creating and destroying each time. An empty stack falls back to the stored create
 * delegate, or gives null without one. delete_last trims the stack back toward m_max over repeated
 * calls, with m_deletable shared between pop and delete_last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 오브젝트 풀의 정석이라고 생각됩니다
/// </summary>
public class BaseObjectPool<T> where T : Object
{
    private CreateFunc create_fn;
    public string m_strKey = null;
    private Stack<T> m_objects = null;
    private bool m_deletable = false;
    private int m_max = 3;

    public delegate T CreateFunc();

    public BaseObjectPool()
    {
        m_objects = new Stack<T>();
    }
    public BaseObjectPool(CreateFunc fn)
    {
        create_fn = fn;
        m_objects = new Stack<T>();
    }

    /// <summary>
    /// A max of 0 makes the cap equal the prefill count, e.g. count 5 and max 0 give m_max 5.
    /// </summary>
    public BaseObjectPool(int count, CreateFunc fn, int max = 0)
    {
        if (max == 0) max = count;
        m_max = max;

        create_fn = fn;

        m_objects = new Stack<T>(count);
        for (int i = 0; i < count; ++i)
        {
            m_objects.Push(create_fn());
        }


    }


    /// <summary>
    /// 할당
    /// </summary>
    public void build(int count, CreateFunc fn)
    {
        // Replaces the stack, so objects pooled before are dropped without being destroyed.
        m_max = count;
        create_fn = fn;

        m_objects = new Stack<T>(count);
        for (int i = 0; i < count; ++i)
        {
            m_objects.Push(create_fn());
        }

    }

    public T pop()
    {
        if (m_objects.Count == 0)
        {
            // Objects made here were never counted in the stack, so pushing them back can grow it
            // past m_max.
            if (null != create_fn) return create_fn();

            return null;
        }

        m_deletable = false;

        return m_objects.Pop();
    }

    public T[] To_Array()
    {
        return m_objects.ToArray();
    }

    public void clear()
    {
        m_objects.Clear();
    }

    public void push(T obj)
    {
        m_objects.Push(obj);
    }

    public void delete_last()
    {
        // At or below the cap nothing is destroyed and any pending deletion is cancelled.
        if (m_objects.Count <= m_max)
        {
            m_deletable = false;
            return;
        }

        // Needs two calls in a row above the cap to destroy one object: the first only arms the
        // flag, and a pop in between disarms it.
        if (m_deletable)
        {
            T window = m_objects.Pop();
            Object.Destroy(window, 0);
            return;
        }

        m_deletable = true;
    }

}
