using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ValraRa
{
    /// <summary>
    /// A keyed list of pairs that an ItemsControl can bind to: Add and Remove raise
    /// CollectionChanged with the pair and its index. Items keep the order they were added in.
    /// Enumeration walks a copy, so a background thread may enumerate while the UI thread adds
    /// or removes.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public bool ContainsKey(TKey key)
        {
            lock (items) return IndexOf(key) >= 0;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (items)
                {
                    int index = IndexOf(key);
                    if (index < 0) throw new KeyNotFoundException();
                    return items[index].Value;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when the key is already present, as Dictionary does.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            var pair = new KeyValuePair<TKey, TValue>(key, value);
            int index;
            lock (items)
            {
                if (IndexOf(key) >= 0) throw new System.ArgumentException("An item with the same key has already been added.");
                items.Add(pair);
                index = items.Count - 1;
            }
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, pair, index));
        }

        /// <summary>
        /// False when the key is not present.
        /// </summary>
        public bool Remove(TKey key)
        {
            KeyValuePair<TKey, TValue> pair;
            int index;
            lock (items)
            {
                index = IndexOf(key);
                if (index < 0) return false;
                pair = items[index];
                items.RemoveAt(index);
            }
            Changed(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, pair, index));
            return true;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            KeyValuePair<TKey, TValue>[] copy;
            lock (items) copy = items.ToArray();
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int IndexOf(TKey key)
        {
            return items.FindIndex(p => EqualityComparer<TKey>.Default.Equals(p.Key, key));
        }

        private void Changed(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
