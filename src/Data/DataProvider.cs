using System;
using Microsoft.Win32;

namespace Solbetec.Data
{
    public abstract class DataProvider
    {
        public enum SearchScope { Base, SubTree }

        public abstract DataNode search(string path, SearchScope scope, string filter);

        public abstract void update(DataNode node, bool subTree);
    }

    /// <summary>
    /// The registry of a host below HKEY_LOCAL_MACHINE: "." is this machine, another name that
    /// host's remote registry. The registry is opened by search and update, not here.
    /// </summary>
    public class DataProviderRegistry : DataProvider
    {
        private string host;
        private string parentPath;

        public DataProviderRegistry(string host)
        {
            this.host = host;
        }

        private RegistryKey openBaseKey()
        {
            if (host == ".") {
                return Registry.LocalMachine;
            }
            return RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host);
        }

        /// <summary>
        /// Reads the key at path with its values and, for SubTree, all its subkeys. A missing key
        /// throws NullReferenceException. The filter is not used.
        /// </summary>
        public override DataNode search(string path, SearchScope scope, string filter)
        {
            int i = path.LastIndexOf('\\');
            parentPath = (i < 0) ? "" : path.Substring(0, i);
            using (RegistryKey key = openBaseKey().OpenSubKey(path)) {
                return read(key, path.Substring(i + 1), scope == SearchScope.SubTree);
            }
        }

        private static DataNode read(RegistryKey key, string rdn, bool subTree)
        {
            DataNode node = new DataNode(rdn);
            node.storedRdn = rdn;
            foreach (string name in key.GetValueNames()) {
                node.entries[name] = new DataAttribute(name, key.GetValue(name), false);
            }
            if (subTree) {
                foreach (string name in key.GetSubKeyNames()) {
                    using (RegistryKey sub = key.OpenSubKey(name)) {
                        node.addChild(read(sub, name, true));
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Writes the node searched last (or one of its descendants) back: changed and new values
        /// and new nodes; a renamed node is written whole under its new name and its old key goes;
        /// a node in state _DELETE is deleted, a _TEMP node is never written.
        /// </summary>
        public override void update(DataNode node, bool subTree)
        {
            using (RegistryKey key = openBaseKey().CreateSubKey(pathOf(node.parent))) {
                write(key, node, false, subTree);
            }
        }

        private string pathOf(DataNode node)
        {
            return (node == null) ? parentPath : pathOf(node.parent) + "\\" + node.storedRdn;
        }

        private static void write(RegistryKey parentKey, DataNode node, bool all, bool subTree)
        {
            if (node.state == DataNode.State._TEMP) {
                return;
            }
            if ((node.storedRdn != null) && ((node.state == DataNode.State._DELETE) || (node.storedRdn != node.getRdn()))) {
                parentKey.DeleteSubKeyTree(node.storedRdn, false);
                node.storedRdn = null;
                all = true;
            }
            if (node.state == DataNode.State._DELETE) {
                return;
            }
            using (RegistryKey key = parentKey.CreateSubKey(node.getRdn())) {
                foreach (DataAttribute da in node.entries.Values) {
                    if (all || da.changed) {
                        key.SetValue(da.getName(), da.getValue());
                        da.changed = false;
                    }
                }
                node.storedRdn = node.getRdn();
                if (subTree) {
                    foreach (DataNode child in node.childs.Values) {
                        write(key, child, all, true);
                    }
                }
            }
        }
    }
}
