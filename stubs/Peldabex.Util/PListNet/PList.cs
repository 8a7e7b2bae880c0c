// Stand-in for the vendor's PListNet: hands the parsing on to plist-cil and wraps its nodes.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;
using Peldabex.Util.PListNet.Nodes;

namespace Peldabex.Util.PListNet
{
    public static class PList
    {
        public static PNode Load(Stream stream)
        {
            return PNode.Wrap(PropertyListParser.Parse(stream));
        }
    }
}

namespace Peldabex.Util.PListNet.Nodes
{
    public class PNode
    {
        protected readonly NSObject value;

        protected PNode(NSObject value)
        {
            this.value = value;
        }

        /// <summary>
        /// Only dictionaries and strings get their own node types in this stub; arrays, numbers,
        /// booleans, dates and data stay plain PNode, unlike PListNet, which has a node class for
        /// each.
        /// </summary>
        internal static PNode Wrap(NSObject value)
        {
            if (value is NSDictionary)
                return new DictionaryNode((NSDictionary)value);
            if (value is NSString)
                return new StringNode((NSString)value);
            return new PNode(value);
        }

        public override string ToString()
        {
            return value == null ? string.Empty : value.ToString();
        }
    }

    public class StringNode : PNode
    {
        internal StringNode(NSString value) : base(value)
        {
        }

        public string Value
        {
            get { return ((NSString)value).Content; }
        }
    }

    public class DictionaryNode : PNode, IEnumerable<KeyValuePair<string, PNode>>
    {
        internal DictionaryNode(NSDictionary value) : base(value)
        {
        }

        private NSDictionary Dictionary
        {
            get { return (NSDictionary)value; }
        }

        public int Count
        {
            get { return Dictionary.Count; }
        }

        public bool ContainsKey(string key)
        {
            return Dictionary.ContainsKey(key);
        }

        public PNode this[string key]
        {
            get { return Wrap(Dictionary[key]); }
        }

        public IEnumerator<KeyValuePair<string, PNode>> GetEnumerator()
        {
            return Dictionary.Select(p => new KeyValuePair<string, PNode>(p.Key, Wrap(p.Value))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
