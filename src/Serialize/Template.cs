/*
 * Holds key-value pairs in a serializable list, since Unity serializes lists but not Dictionary,
 * and builds a Dictionary from that list the first time GetTable is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Serialize {
    [Serializable]
    public class KeyAndValue<TKey, TValue> {
        public TKey Key;
        public TValue Value;

        public KeyAndValue(TKey key, TValue value) {
            this.Key = key;
            this.Value = value;
        }

        public KeyAndValue(KeyValuePair<TKey, TValue> pair) {
            this.Key = pair.Key;
            this.Value = pair.Value;
        }
    }

    [Serializable]
    public class TableBase<TKey, TValue, Type> where Type : KeyAndValue<TKey, TValue> {
        [SerializeField]
        private List<Type> list;

        private Dictionary<TKey, TValue> table;

        public TableBase() {

        }

        public Dictionary<TKey, TValue> GetTable() {
            // The dictionary is built once and cached, so later changes to the list made through
            // GetList do not show up in it.
            if (null == table) {
                table = ConvertListToDictionary(this.list);
            }
            return table;
        }
        public List<Type> GetList() {
            // Makes a new empty list when none exists, and GetTable will read that list if it has
            // not yet built its dictionary.
            if (null == list) {
                list = new List<Type>();
            }
            return list;
        }

        private static Dictionary<TKey, TValue> ConvertListToDictionary(List<Type> list) {
            var newTable = new Dictionary<TKey, TValue>();

            foreach (KeyAndValue<TKey, TValue> pair in list) {
                // Add throws on a duplicate key, and the foreach throws if the list is null, so
                // GetTable needs a list that already exists.
                newTable.Add(pair.Key, pair.Value);
            }

            return newTable;
        }
    }
}
