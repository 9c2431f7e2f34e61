/*
 * Identifies a tree node by a view kind and a string key. The int constructor stores the number as
 * invariant-culture text and also keeps it in Sequence. The equality operators compare only the
 * key and the view kind, so separate instances with the same pair are equal, and that is how node
 * lookup matches.
 */
namespace Nortetro.FinanceExplorer
{
    using System.Globalization;
    using System.Windows;

    class Tag
    {
        string Key { get; }
        public Views ViewID;
        public string AccountID;
        public int Sequence;

        /// <summary>
        /// The key defaults to empty for views that need no key.
        /// </summary>
        public Tag(Views viewID, string key = "")
        {
            ViewID = viewID;
            Key = key;
        }

        public Tag(Views viewID, int key)
        {
            ViewID = viewID;
            Key = key.ToString(CultureInfo.InvariantCulture);
            // Sequence keeps the number, but equality compares only the Key text, so new Tag(v, 5)
            // equals new Tag(v, "5").
            Sequence = key;
        }

        public static bool operator ==(Tag left, Tag right)
        {
            // The same reference, including both being null, counts as equal.
            if (ReferenceEquals(left, right))
                return true;

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            // AccountID and Sequence play no part in equality.
            if (left.Key == right.Key && left.ViewID == right.ViewID)
                return true;

            return false;

        }

        public static bool operator !=(Tag left, Tag right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Tag);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode() ^ ViewID.GetHashCode();
        }
    }


}
