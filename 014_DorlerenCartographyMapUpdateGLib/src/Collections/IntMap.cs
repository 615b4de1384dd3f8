/*
 * Keeps an integer count per key in a dictionary, and a key that was never set reads as 0.
 * Increment and Decrement read through GetCount, so on a missing key they store plus or minus the
 * amount; for example, Decrement(k, 3) on an empty map stores -3. Zero keeps the key with a count
 * of 0, while Delete removes it; both then read as 0.
 */
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.GLib.Collections {
    public class IntMap<T> {
        private Dictionary<T,int> m_counts;

        public int this [T key] {
            get {
                return GetCount(key);
            }
            set {
                SetCount(key, value);
            }
        }

        public IntMap() {
            m_counts = new Dictionary<T,int>();
        }

        public int GetCount(T key) {
            int value;
            if (!m_counts.TryGetValue(key, out value)) {
                return 0;
            }
            return value;
        }

        public int SetCount(T key, int count) {
            m_counts[key] = count;
            return count;
        }

        public int Zero(T key) {
            SetCount(key, 0);
            return 0;
        }

        /// <summary>
        /// Returns the stored result, for example 5 after Increment(k, 2) on a count of 3.
        /// </summary>
        public int Increment(T key, int amount = 1) {
            int value = GetCount(key) + amount;
            m_counts[key] = value;
            return value;
        }

        public int Decrement(T key, int amount = 1) {
            int value = GetCount(key) - amount;
            m_counts[key] = value;
            return value;
        }

        public bool Delete(T key) {
            return m_counts.Remove(key);
        }

        public IEnumerable<T> GetKeys() {
            return m_counts.Keys;
        }

        public IEnumerable<int> GetAll() {
            return m_counts.Values;
        }

        public int SetAll(int count) {
            // Changes only keys already present; copying the keys first lets the loop write
            // without changing the dictionary being enumerated.
            var allKeys = new List<T>(m_counts.Keys);
            foreach (var key in allKeys) {
                m_counts[key] = count;
            }
            return count;
        }

        public int ZeroAll() {
            SetAll(0);
            return 0;
        }

        public IEnumerable<int> IncrementAll(int amount = 1) {
            var allKeys = new List<T>(m_counts.Keys);
            foreach (var key in allKeys) {
                Increment(key, amount);
            }
            // Returns the dictionary's live Values view, which shows later changes rather than a
            // snapshot.
            return m_counts.Values;
        }

        public IEnumerable<int> DecrementAll(int amount = 1) {
            var allKeys = new List<T>(m_counts.Keys);
            foreach (var key in allKeys) {
                Decrement(key, amount);
            }
            return m_counts.Values;
        }

        public void Clear() {
            m_counts.Clear();
        }
    }
}
