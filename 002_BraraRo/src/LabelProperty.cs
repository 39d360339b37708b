/*
 * Stores a contact group's labels as one string in which each non-empty label is followed by a
 * separator, and splits that string back into an array on every query. Lookup, hashing, equality
 * and overlap tests all work on that split array, so label order never matters to them.
 * ContainsLabel ignores case, while GetHashCode, Equals and Contains compare case-sensitively.
 */
using System;
using System.Text;

namespace BraraRo
{
    /// <summary>
    /// One label property means a contact group
    /// </summary>
    public class LabelProperty
    {
        // seperator between groupname
        private const string KEY_SEPARATOR = "#$%";
        /// <summary>
        /// The joined labels; empty when no labels were given.
        /// </summary>
        private string _key;
        /// <summary>
        /// An array, because Split takes its string separators as an array.
        /// </summary>
        private string[] KEY_SEPARATORS = { KEY_SEPARATOR };

        public LabelProperty(params string[] labels)
        {
            this._key = string.Empty;
            
            // A null array leaves the key empty, so every method then sees zero labels.
            if (labels != null)
            {
                StringBuilder sb = new System.Text.StringBuilder();
                foreach (string each in labels)
                {
                    if (!string.IsNullOrEmpty(each))
                    {
                        // Null and empty labels are skipped, so ("a", "", "b") gives "a#$%b#$%",
                        // trailing separator included.
                        sb.Append(each).Append(LabelProperty.KEY_SEPARATOR);
                    }
                }
                this._key = sb.ToString();
            }
            else
            {
                Console.WriteLine("Label Property's labels is null");
            }
        }

        public string[] GetLabels()
        {
            // Removing empty entries drops the empty piece after the trailing separator. A label
            // that itself contains the separator comes back as several labels.
            return _key.Split(KEY_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Check if this one label property contains target label
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool ContainsLabel(string target)
        {
            string[] current = this.GetLabels();

            foreach (string each in current)
            {
                // Ordinal ignore-case comparison, so "Work" matches "work".
                if (String.Equals(target, each, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            string[] labels = this.GetLabels();
            int hash = 0;
            for (int i = 0; i < labels.Length; i++)
            {
                // Only the first occurrence of each label is hashed, so a repeated label does not
                // cancel itself out under XOR. XOR also makes the result independent of order, and
                // no labels give 0.
                if (Array.IndexOf(labels, labels[i]) == i)
                {
                    hash ^= labels[i].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Equals check only goes into the first layer for containing,
        /// it won't go into deeper level to compare structures or properties...
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // A property with no labels equals nothing, itself included.
            if (string.IsNullOrEmpty(_key))
            {
                return false;
            }

            LabelProperty target = (LabelProperty) obj;
            string[] targetLabels = target.GetLabels();
            string[] labels = this.GetLabels();

            int labelSize = labels.Length;
            int targetSize = targetLabels.Length;

            // Equal label counts are required before the containment check below.
            if ((targetSize != labelSize) || targetSize == 0 || labelSize == 0)
            {
                return false;
            }

            // Every target label must appear among this property's labels, compared
            // case-sensitively, so [a,b] equals [b,a] but not [a,c].
            for (int i = 0; i < targetSize; i++)
            {
                bool containThisOne = false;
                for (int j = 0; j < labelSize; j++)
                {
                    if (targetLabels[i] == labels[j])
                    {
                        containThisOne = true;
                        break;
                    }
                }
                if (!containThisOne)
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            // The raw joined key, trailing separator included.
            return this._key;
        }

        /// <summary>
        /// Returns true if at least one label of target is also one of its labels
        /// e.g. [a,b,c] or [a,b,x]
        /// and [a,b] is target, then the contain function returns true
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Contains(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (string.IsNullOrEmpty(_key))
            {
                return false;
            }

            LabelProperty target = (LabelProperty)obj;
            string[] targetLabels = target.GetLabels();
            string[] labels = this.GetLabels();

            int labelSize = labels.Length;
            int targetSize = targetLabels.Length;

            if (targetSize == 0 || labelSize == 0)
            {
                return false;
            }

            // Returns at the first shared label, compared case-sensitively. For labels [a,b,x] and
            // target [a,b], it stops on "a".
            for (int i = 0; i < targetSize; i++)
            {
                for (int j = 0; j < labelSize; j++)
                {
                    if (targetLabels[i] == labels[j])
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
