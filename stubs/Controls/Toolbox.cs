// Stands in for the controls library's toolbox parts: tabs, items, colour styles and their collections.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace REX.Controls.Forms.CREXToolbox
{
    public static class Toolbox
    {
        public enum ColorStyle
        {
            None,
            Custom2
        }

        public class Tab
        {
            private bool opened;

            public string Text { get; set; }
            public string Name { get; set; }
            public object Tag { get; set; }
            public ItemCollection Items { get; } = new ItemCollection();
            public bool AllowDelete { get; set; }

            public bool Opened
            {
                get { return opened; }
                set
                {
                    opened = value;
                    Items.Host?.Changed();
                }
            }
        }

        public class Item
        {
            internal ItemCollection Owner;

            public string Text { get; set; }
            public string Name { get; set; }
            public Image Image { get; set; }
            public object Tag { get; set; }

            // The toolbox the item is shown in, or null while it is in none.
            public HostToolbox Toolbox
            {
                get { return Owner?.Host; }
            }

            public void Select()
            {
                Toolbox.SelectItem(this);
            }
        }
    }

    public class TabCollection : IEnumerable
    {
        private readonly List<Toolbox.Tab> list = new List<Toolbox.Tab>();
        private readonly HostToolbox host;

        internal TabCollection(HostToolbox host)
        {
            this.host = host;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public void Add(Toolbox.Tab tab)
        {
            tab.Items.Host = host;
            list.Add(tab);
            host.Changed();
        }

        public void Clear()
        {
            foreach (Toolbox.Tab tab in list)
            {
                tab.Items.Host = null;
            }
            list.Clear();
            host.Changed();
        }

        // Enumerates a copy, so the collection may change during the loop.
        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }

    public class ItemCollection : IEnumerable
    {
        private readonly List<Toolbox.Item> list = new List<Toolbox.Item>();
        internal HostToolbox Host;

        public int Count
        {
            get { return list.Count; }
        }

        public Toolbox.Item this[int index]
        {
            get { return list[index]; }
        }

        public void Add(Toolbox.Item item)
        {
            item.Owner = this;
            list.Add(item);
            Host?.Changed();
        }

        public void Remove(Toolbox.Item item)
        {
            if (list.Remove(item))
            {
                item.Owner = null;
            }
            Host?.Changed();
        }

        public void Clear()
        {
            foreach (Toolbox.Item item in list)
            {
                item.Owner = null;
            }
            list.Clear();
            Host?.Changed();
        }

        // Like a list's, the enumerator fails once the collection changes during the loop.
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
