/*
 * Keeps a stack of reusable T objects that the constructors or build can prefill through a
 * creation callback. pop hands out a stored item, or makes a new one when the stack is empty, and
 * push takes items back. delete_last trims surplus items while the stack is over m_max.
 */
using System.Collections.Generic;

public class BasePool<T> {
    public delegate T CreateFunc(BasePool<T> self);
    CreateFunc create_fn;
    public string m_strKey;
    public int m_index;
    Stack<T> m_pool;
    bool m_deletable;
    int m_max = 3;

    public BasePool() {
        m_pool = new Stack<T>();
    }

    public BasePool(CreateFunc fn) {
        create_fn = fn;
        m_pool = new Stack<T>();
    }

    /// <summary>
    /// When _max is 0 the cap equals the prefill count, so (5, fn) creates 5 items and sets m_max
    /// to 5.
    /// </summary>
    public BasePool(int _count, CreateFunc fn, int _max = 0) {
        if (_max == 0)
            _max = _count;
        m_max = _max;
        create_fn = fn;
        m_pool = new Stack<T>(_count);
        for (int i = 0; i < _count; i++) {
            m_pool.Push(create_fn(this));
        }
    }

    public void build(int _count, CreateFunc fn) {
        m_max = _count;
        create_fn = fn;
        m_pool = new Stack<T>(_count);
        for (int i = 0; i < _count; i++) {
            m_pool.Push(create_fn(this));
        }
    }

    public void push(T obj) {
        m_pool.Push(obj);
    }

    /// <summary>
    /// Returns default(T) when the stack is empty and no creation callback was given.
    /// </summary>
    public T pop() {
        if (m_pool.Count == 0)
        {
            if (null != create_fn) {
                return create_fn(this);
            }
            return default(T);
        }
        m_deletable = false;
        var item = m_pool.Pop();
        return item;
    }

    public void clear() {
        m_pool.Clear();
    }

    public T[] to_array() {
        return m_pool.ToArray();
    }

    /// <summary>
    /// Over the cap it takes two calls to drop one item: the first only sets m_deletable and the
    /// second pops. A pop() in between, or falling back to m_max, clears the flag.
    /// </summary>
    public void delete_last() {
        if (m_pool.Count <= m_max) {
            m_deletable = false;
        } else {
            if (m_deletable) {
                var obj = m_pool.Pop();
            } else {
                m_deletable = true;
            }
        }
    }
}
