using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using GeometryLib;

namespace LibraLib
{
    /// <summary>
    /// Element storage. Based on a key-value dictionary of Id-Element pairs. Also holds a Name-Id dictionary for element look-up by name
    /// </summary>
    /// <typeparam name="E">Any type inheriting Element</typeparam>
    public class Storage<E> : IEnumerable where E : Element
    {
        public IEqualityComparer<int> Comparer { get { return storage.Comparer; } }
        public int Count { get { return storage.Count; } }


        private Dictionary<int, E> storage;
        private Dictionary<string, HashSet<int>> map;
        private Dictionary<int, int> sequence;     // holds sequential order of conception of elements; Key = sequential Id, Value = element Id
        /// <summary>
        /// Only ever grows, so slots freed by Remove are not reused and sequence keys can have
        /// gaps; ordering relies on sorting the keys, not on them being contiguous.
        /// </summary>
        private int last_position = 0;


        public Storage()
        {
            storage = new Dictionary<int, E>();
            map = new Dictionary<string, HashSet<int>>();
            sequence = new Dictionary<int, int>();
        }
        public Storage(int capacity)
        {
            storage = new Dictionary<int, E>(capacity);
            map = new Dictionary<string, HashSet<int>>(capacity);
            sequence = new Dictionary<int, int>(capacity);
        }
        /// <summary>
        /// Copies the three dictionaries of the source, keeping its slots, so adding or removing
        /// through either storage leaves the other unchanged. The elements themselves are shared.
        /// </summary>
        public Storage(Storage<E> storage_to_copy) // where, no doubt 'E':Element. Cannot copy a type-agnostic Storage object into another storage of given type
        {
            this.storage = new Dictionary<int, E>(storage_to_copy.storage);
            this.map = storage_to_copy.map.ToDictionary(x => x.Key, x => new HashSet<int>(x.Value));
            this.sequence = new Dictionary<int, int>(storage_to_copy.sequence);
            this.last_position = storage_to_copy.last_position;
        }


        public bool Contains(int elementId)
        {
            return this.storage.Keys.Contains(elementId);
        }
        public bool Contains(E obj)
        {
            return this.Contains(obj.Id);
        }
        public bool Contains(string elementName)
        {
            // A name also counts as present if its alternative form from
            // Model.ReturnAlternativeElementName is a key, matching the lookup in GetByName.
            return this.map.Keys.Contains(elementName) || this.map.Keys.Contains(Model.ReturnAlternativeElementName(elementName));
        }


        /// <summary>
        /// Attemts to add an element to the storage. If an element made with the same Id is already present, it returns the already existing element
        /// </summary>
        /// <param name="obj">element to add</param>
        /// <param name="success">addition status</param>
        /// <returns>Returns the added element</returns>
        public E Add(E obj, out bool success)
        {
            success = false;
            // A duplicate Id is not added; success stays false and the argument is returned, not
            // the element already stored under that Id.
            if (this.Contains(obj))
            {
                return obj;
            }

            this.storage[obj.Id] = obj;

            if (this.map.Keys.Contains(obj.Name)) { map[obj.Name].Add(obj.Id); }
            else { map.Add(obj.Name, new HashSet<int> { obj.Id }); }

            // Post-increment: the first element takes slot 0, the next slot 1, and so on.
            sequence[last_position++] = obj.Id;

            success = true;
            return obj;
        }
        /// <summary>
        /// Attemts to add an element to the storage. If an element made with the same Id is already present, it returns the already existing element
        /// </summary>
        /// <param name="obj">element to add</param>
        /// <returns>Returns the added element</returns>
        public E Add(E obj)
        {
            bool success;
            return Add(obj, out success);
        }
        public void AddRange(IEnumerable<E> to_add, out int successful_additions)
        {
            successful_additions = 0;
            foreach (E obj in to_add)
            {
                bool success;
                this.Add(obj, out success);
                if (success) { successful_additions++; }
            }
        }
        public void AddRange(IEnumerable<E> to_add)
        {
            int successful_additions;
            AddRange(to_add, out successful_additions);
        }
        /// <summary>
        /// Adds other's elements to this storage in other's order, each taking the next slot here;
        /// an element whose Id is already present is skipped, as in Add.
        /// </summary>
        public void AddRange(Storage<E> other)
        {
            this.AddRange(other.ToOrderedList());
        }


        /// <summary>
        /// last_position is not reset, so elements added after Clear keep taking higher slots.
        /// </summary>
        public void Clear()
        {
            this.storage.Clear();
            this.map.Clear();
            this.sequence.Clear();
        }
        public bool Remove(E obj)
        {
            bool success = storage.Remove(obj.Id);
            // When the name holds just this Id the whole key is dropped; otherwise only the Id is
            // taken out of the set.
            if (this.map.Keys.Contains(obj.Name))
            {
                if (this.map[obj.Name].Count == 1) { success = success && map.Remove(obj.Name); }
                else { success = success && map[obj.Name].Remove(obj.Id); }
            }

            // If the Id is not in sequence, FirstOrDefault yields key 0 and the slot-0 entry would
            // be removed instead, so this relies on the element being stored.
            int sequential_id = this.sequence.FirstOrDefault(x => x.Value == obj.Id).Key;
            success = success && this.sequence.Remove(sequential_id);

            return success;
        }
        public bool Remove(int elementId)
        {
            bool found;
            E item = this.GetById(elementId, out found);
            if (found) { return this.Remove(item); }
            return false;
        }


        public E this[int elementId]
        {
            get { return this.GetById(elementId); }
        }

        public Storage<E> GetByName(string elementName, out bool found)
        {
            HashSet<int> ids;

            found = map.TryGetValue(elementName, out ids);
            if (!found) found = map.TryGetValue(Model.ReturnAlternativeElementName(elementName), out ids);

            if (found)
            {
                // The subset is a new storage with fresh slots, and its order follows the HashSet,
                // not the original insertion order.
                Storage<E> subset = new Storage<E>(ids.Count);
                foreach (int id in ids)
                {
                    subset.Add(storage[id]);
                }
                return subset;
            }
            else { return null; }
        }
        public Storage<E> GetByName(string elementName)
        {
            bool found;
            return GetByName(elementName, out found);
        }

        public E GetById(int elementId, out bool found)
        {
            E obj;
            found = storage.TryGetValue(elementId, out obj);

            if (found) { return obj; }
            else { return null; }
        }
        public E GetById(int elementId)
        {
            bool found;
            return GetById(elementId, out found);
        }


        public E LastElement  //Getter property
        {
            // Throws on an empty storage, because Max has no keys to work on. It gives the most
            // recently added element still present.
            get { return storage[sequence[sequence.Keys.Max()]]; }
        }
        /// <summary>
        /// An Id that is not found passes null to Add, which fails on obj.Id, so every requested Id
        /// has to exist.
        /// </summary>
        public Storage<E> Select(List<int> elementIds)
        {
            Storage<E> subset = new Storage<E>();
            foreach (int id in elementIds)
            {
                subset.Add(this.GetById(id));
            }
            return subset;
        }
        /// <summary>
        /// Gives new dictionaries holding the same element instances, in storage enumeration order,
        /// with slots renumbered from 0.
        /// </summary>
        public Storage<E> Copy()
        {
            Storage<E> copy = new Storage<E>();
            foreach (E obj in storage.Values)
            {
                copy.Add(obj);
            }
            return copy;
        }


        public E[] ToArray()
        {
            return storage.Values.ToArray();
        }
        public List<E> ToList()
        {
            return storage.Values.ToList();
        }
        /// <summary>
        /// Sorts the slot keys, so the result is in insertion order even after removals leave gaps,
        /// e.g. slots 0, 2, 5 give the 1st, 3rd and 6th added.
        /// </summary>
        public List<E> ToOrderedList()
        {
            var slots = sequence.Keys.ToList();
            slots.Sort();

            List<E> ordered = new List<E>();
            foreach (int slot in slots)
            {
                ordered.Add(storage[sequence[slot]]);
            }
            return ordered;
        }
        public List<int> Ids()
        {
            return storage.Keys.ToList();
        }
        public List<string> Names()
        {
            return map.Keys.ToList();
        }
        public IEnumerator GetEnumerator()
        {
            return this.storage.Values.GetEnumerator();
        }
        /// <summary>
        /// Call this after an element's Name has changed. The map still files the element under its
        /// old name, so that old key is found by scanning for the Id.
        /// </summary>
        internal void UpdateChangeOfName(E obj_with_new_name)
        {
            bool _found = storage.Keys.Contains(obj_with_new_name.Id);
            if (!_found) { return; }

            string old_name = "";

            foreach (KeyValuePair<string, HashSet<int>> pair in this.map)
            {
                if (pair.Value.Contains(obj_with_new_name.Id))
                {
                    old_name = pair.Key;
                    break;
                }
            }

            // GetByName counts every Id sharing the old name; at 1, only this element had it, so
            // the whole key can go.
            if (GetByName(old_name).Count == 1)
            {
                this.map.Remove(old_name);  // there is no other element with this name anymore
            }
            else { map[old_name].Remove(obj_with_new_name.Id); }

            if (this.map.Keys.Contains(obj_with_new_name.Name)) { map[obj_with_new_name.Name].Add(obj_with_new_name.Id); }
            else { map.Add(obj_with_new_name.Name, new HashSet<int> { obj_with_new_name.Id }); }

        }
        public string[] ToStrings()
        {
            string[] strings = new string[Count];
            int i = 0;
            foreach (E obj in storage.Values)
            {
                strings[i] = obj.ToString();
                i++;
            }
            return strings;
        }


        public override string ToString()
        {
            string[] strings = this.ToStrings();
            string info = "";
            foreach (string s in strings)
            {
                info += Environment.NewLine + s;
            }

            return "Storage of " + typeof(E).Name + "s:" + info;
        }
        public string ToSummaryString()
        {
            string info = "";
            foreach (KeyValuePair<string, HashSet<int>> pair in this.map)
            {
                info += "'" + pair.Key + "'";
                if (pair.Value.Count > 0) { info += "(" + StringRoutines.MULTIPLICATION + pair.Value.Count + ")"; }
                info += ",";
            }
            // TrimEnd with the last character strips every trailing comma, leaving
            // "'a'(×2),'b'(×1)".
            info = string.IsNullOrEmpty(info) ? "empty" : info.TrimEnd(info[info.Length - 1]);
            return info;
        }
    }
    public static class StorageUtil
    {
        /// <summary>
        /// Convenience extensions for plain lists and sequences of elements, matching them by Id
        /// rather than by reference.
        /// </summary>
        public static List<E> SortById<E>(this List<E> list) where E : Element => list.OrderBy(e => e.Id).ToList();
        public static List<int> Ids<E>(this IEnumerable<E> elements) where E: Element => elements.Select(e => e.Id).ToList();
        public static List<string> Names<E>(this IEnumerable<E> elements) where E : Element => elements.Select(e => e.Name).ToList();

        /// <summary>
        /// Locates the first occurence of an element with the specified Id in the list
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="list"></param>
        /// <param name="element_id"></param>
        /// <returns>The first matching element, or null if no such element is recognized</returns>
        public static E GetFirst<E>(this List<E> list, int element_id) where E : Element => list.Find(e => e.Id == element_id);
        /// <summary>
        /// Locates all occurences of an element with the specified Id in the list
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="list"></param>
        /// <param name="element_id"></param>
        /// <returns>A list of matching elements, empty if no such element is recognized</returns>
        public static List<E> GetAll<E>(this List<E> list, int element_id) where E : Element => list.FindAll(e => e.Id == element_id);

        /// <summary>
        /// Removes a the first occurence of an element made with the specified Id
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="list"></param>
        /// <param name="element_id"></param>
        public static void RemoveFirst<E>(this List<E> list, int element_id) where E : Element
        {
            E to_remove = list.Find(e => e.Id == element_id);
            if (to_remove != null) { list.Remove(to_remove); }
        }
        /// <summary>
        /// Removes all occurences of an element made with the specified Id
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="list"></param>
        /// <param name="element_id"></param>
        public static void RemoveAll<E>(this List<E> list, int element_id) where E : Element
        {
            List<E> erasure = list.FindAll(e => e.Id == element_id);
            // FindAll never returns null, so every match found is removed, even when that is an
            // empty list.
            if (erasure != null) { CollectionRoutines.Remove<E>(list, erasure); }
        }

        /// <summary>
        /// Converts a <see cref="List{E}"/> into a <see cref="Storage{E}"/> db structure.
        /// </summary>
        /// <typeparam name="E">Any type that inherits Element</typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Storage<E> ToStorage<E>(this IEnumerable<E> source) where E : Element
        {
            Storage<E> storage = new Storage<E>();
            foreach (E element in source)
            {
                storage.Add(element);
            }
            return storage;
        }

        /// <summary>
        /// Converts a <see cref="Storage{CHILD}"/> holding a particular type of LibraElements into another  <see cref="Storage{PARENT}"/> holding LibraElements of a parent type.
        /// Providing this won't do anything - CHILD inherits PARENT and all elements are LibraElements. But we want to ease this.
        /// </summary>
        /// <typeparam name="CHILD">CHILD type</typeparam>
        /// <typeparam name="PARENT">Parent type that CHILD inherits</typeparam>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static Storage<PARENT> Convert<CHILD, PARENT>(this Storage<CHILD> storage) where CHILD : PARENT where PARENT : Element
        {
            Storage<PARENT> parents = new Storage<PARENT>();
            foreach (CHILD child in storage.ToList()) parents.Add(child);
            return parents;
        }
        /// <summary>
        /// Converts a <see cref="Storage{PARENT}"/> holding LibraElements of a parent type into another  <see cref="Storage{CHILD}"/> holding LibraElements of a CHILD type.
        /// </summary>
        /// <typeparam name="CHILD">CHILD type</typeparam>
        /// <typeparam name="PARENT">Parent type that CHILD inherits</typeparam>
        /// <param name="storage"></param>
        /// <returns></returns>
        public static Storage<CHILD> Convert<CHILD, PARENT>(this Storage<PARENT> storage) where CHILD : PARENT where PARENT : Element
        {
            Storage<CHILD> children = new Storage<CHILD>();
            foreach (PARENT parent in storage.ToList()) children.Add((CHILD)parent);
            return children;
        }
    }
}
