/*
 * Stores a true or false flag per key in a dictionary, and any key that was never set reads as
 * false. Unset and UnsetAll write false but keep the keys, so GetKeys still lists them; only
 * Delete and Clear remove keys.
 */
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.GLib.Collections {
    public class BoolMap<T> {
        private Dictionary<T,bool> m_flags;

        public bool this [T key] {
            get {
                return GetFlag(key);
            }
            set {
                SetFlag(key, value);
            }
        }

        public BoolMap() {
            m_flags = new Dictionary<T,bool>();
        }

        public bool GetFlag(T key) {
            bool flag;
            if (!m_flags.TryGetValue(key, out flag)) {
                return false;
            }
            return flag;
        }

        public void SetFlag(T key, bool flag) {
            m_flags[key] = flag;
        }

        public void Unset(T key) {
            SetFlag(key, false);
        }

        public bool Delete(T key) {
            return m_flags.Remove(key);
        }

        public IEnumerable<T> GetKeys() {
            return m_flags.Keys;
        }

        public IEnumerable<bool> GetAll() {
            return m_flags.Values;
        }

        public void SetAll(bool flag) {
            // The keys are copied to a list first so the loop can write values without changing
            // the dictionary it is enumerating; only keys already present are changed.
            var allKeys = new List<T>(m_flags.Keys);
            foreach (var key in allKeys) {
                m_flags[key] = flag;
            }
        }

        public void UnsetAll() {
            SetAll(false);
        }

        public void Clear() {
            m_flags.Clear();
        }
    }
}
