// Stand-in for the DevExpress controls that src/ uses: small working classes over Windows Forms,
// written from how src/ calls them, with only those members.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.Utils
{
    public enum FormatType
    {
        None,
        Custom
    }

    /// <summary>
    /// Format applied to a value before it is shown.
    /// </summary>
    public class FormatInfo
    {
        public string FormatString = string.Empty;
        public FormatType FormatType = FormatType.None;

        public string Format(object value)
        {
            IFormattable formattable = value as IFormattable;
            if (FormatType == FormatType.None || formattable == null)
            {
                return Convert.ToString(value);
            }
            return formattable.ToString(FormatString, null);
        }
    }

    /// <summary>
    /// A collection that tells its owner of each item added, so the owner can show it.
    /// </summary>
    public class ItemCollection<T> : Collection<T>
    {
        private readonly Action<T> added;

        public ItemCollection(Action<T> added)
        {
            this.added = added;
        }

        public void AddRange(T[] items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (added != null)
            {
                added(item);
            }
        }
    }
}
