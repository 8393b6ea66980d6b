using System.Collections.Generic;

/// <summary>
/// A shuffle bag: each Shuffle draws a random element not drawn since the bag was last full,
/// and refills the bag once every element has been drawn.
/// </summary>
public class ShuffleList<T>
{
    private readonly List<T> _all = new List<T>();
    private readonly List<T> _bag = new List<T>();

    public ShuffleList()
    {
    }

    public ShuffleList(T[] items)
    {
        _all.AddRange(items);
    }

    public void Add(T item)
    {
        _all.Add(item);
        _bag.Add(item);
    }

    public T Shuffle()
    {
        if (_bag.Count == 0)
        {
            _bag.AddRange(_all);
        }
        int index = UnityEngine.Random.Range(0, _bag.Count);
        T item = _bag[index];
        _bag.RemoveAt(index);
        return item;
    }
}
