using System;
using System.Collections.Generic;

namespace Solbetec.Data
{
    /// <summary>
    /// A named value as the registry holds it: a string (REG_SZ) or an int (REG_DWORD). changed is
    /// set when the value is new or set to another value, and cleared once it is written.
    /// </summary>
    public class DataAttribute
    {
        private string name;
        private object value;
        public bool changed;

        public DataAttribute(string name, object value, bool changed)
        {
            this.name = name;
            this.value = value;
            this.changed = changed;
        }

        public string getName()
        {
            return name;
        }

        public object getValue()
        {
            return value;
        }

        /// <summary>Returns whether the value changed.</summary>
        public bool setValue(object newValue)
        {
            if (Equals(value, newValue)) {
                return false;
            }
            value = newValue;
            changed = true;
            return true;
        }
    }

    /// <summary>
    /// A registry key: its values and its subkeys. Names compare case-insensitively, as the
    /// registry's do. storedRdn is the name the key has in the registry (null while it has none),
    /// so a renamed node is moved when it is written.
    /// </summary>
    public class DataNode
    {
        public enum State { _NORMAL, _DELETE, _TEMP }

        private string rdn;
        public string storedRdn;
        public DataNode parent;
        public State state = State._NORMAL;
        public Dictionary<string, DataNode> childs = new Dictionary<string, DataNode>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, DataAttribute> entries = new Dictionary<string, DataAttribute>(StringComparer.OrdinalIgnoreCase);

        public DataNode(string rdn)
        {
            this.rdn = rdn;
        }

        public string getRdn()
        {
            return rdn;
        }

        public DataAttribute getEntryByName(string name)
        {
            DataAttribute da;
            entries.TryGetValue(name, out da);
            return da;
        }

        /// <summary>Adds a value that the next update writes.</summary>
        public DataAttribute addEntry(string name, object value)
        {
            return entries[name] = new DataAttribute(name, value, true);
        }

        public DataNode addChild(DataNode child)
        {
            child.parent = this;
            childs.Add(child.getRdn(), child);
            return child;
        }

        /// <summary>The first of baseName, baseName 2, baseName 3, ... that no child has.</summary>
        public string getUniqueChildName(string baseName)
        {
            string name = baseName;
            for (int i = 2; childs.ContainsKey(name); i++) {
                name = baseName + " " + i;
            }
            return name;
        }

        /// <summary>
        /// Renames the node, so that the parent lists it under the new name. Returns false, and
        /// keeps the name, when the new name is empty, the same, or a sibling's.
        /// </summary>
        public bool rename(string newRdn)
        {
            if ((newRdn == "") || (newRdn == rdn) || ((parent != null) && (String.Compare(newRdn, rdn, true) != 0) && parent.childs.ContainsKey(newRdn))) {
                return false;
            }
            if (parent != null) {
                parent.childs.Remove(rdn);
                parent.childs.Add(newRdn, this);
            }
            rdn = newRdn;
            return true;
        }
    }
}
