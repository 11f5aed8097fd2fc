using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModuleShared
{
    /// <summary>
    /// A set of ints kept as a sorted list without duplicates. Every number is stored on its own,
    /// so adding 1:1000 stores 1000 entries.
    /// </summary>
    public class SparseRange : IEnumerable<int>
    {
        private readonly List<int> Ranges = new List<int>();

        /// <summary>
        ///     Add a range of numbers
        /// </summary>
        /// <param name="Lower">Number to start the range at (inclusive)</param>
        /// <param name="Upper">Number to end the range at (inclusive)</param>
        public void AddRange(int Lower, int Upper)
        {
            // Does nothing when Lower is greater than Upper.
            for (var i = Lower; i <= Upper; i++)
                InsertInOrder(i);
        }

        /// <summary>
        ///     Add a single number to the range
        /// </summary>
        /// <param name="Item"></param>
        public void Add(int Item)
        {
            InsertInOrder(Item);
        }

        /// <summary>
        ///     Insert a number at its sorted position, unless it is already present
        /// </summary>
        /// <param name="Item"></param>
        private void InsertInOrder(int Item)
        {
            // Keeping the list sorted is what lets BinarySearch work here and in Remove and Next.
            var idx = Ranges.BinarySearch(Item);
            // idx (if positive) contains the index position of the item in the collection OR
            // (if negative) the complement of the index that the item should be put at to keep the list sorted
            if (idx < 0)
                Ranges.Insert(~idx, Item);
        }

        /// <summary>
        ///     Remove a range of numbers
        /// </summary>
        /// <param name="Lower">Number to start removing from (inclusive)</param>
        /// <param name="Upper">Number to end removing at (inclusive)</param>
        public void RemoveRange(int Lower, int Upper)
        {
            for (var i = Lower; i <= Upper; i++)
                Remove(i);
        }

        /// <summary>
        ///     Remove a single number from the range
        /// </summary>
        /// <param name="Item"></param>
        public void Remove(int Item)
        {
            var idx = Ranges.BinarySearch(Item);
            if (idx >= 0)
                Ranges.RemoveAt(idx);
        }

        /// <summary>
        ///     Clear all numbers from this range
        /// </summary>
        public void Clear()
        {
            Ranges.Clear();
        }

        /// <summary>
        ///     Add a range to this range based on an input string
        /// </summary>
        /// <param name="Input">String representation of a single number or range: 1, 50-56 or 100:110</param>
        /// <returns></returns>
        public bool TryAddRange(string Input)
        {
            if (string.IsNullOrWhiteSpace(Input))
                return false;

            // Either ':' or '-' separates the bounds and empty parts are dropped, so "-5" yields
            // one part and adds 5.
            var values = Input.Split(":-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            switch (values.Length)
            {
                case 1:
                    if (!int.TryParse(values[0], out var n))
                        return false;

                    Add(n);

                    break;
                case 2:
                    if (!int.TryParse(values[0], out var lower))
                        return false;

                    if (!int.TryParse(values[1], out var upper))
                        return false;

                    // Reversed bounds are rejected rather than swapped.
                    if (lower > upper)
                        return false;

                    AddRange(lower, upper);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parts are separated by ';' or ','. For example "1,5-7;10:11" adds 1, 5, 6, 7, 10 and 11.
        /// If a part fails, the parts before it stay added.
        /// </summary>
        public bool TryAddRanges(string Input)
        {
            if (string.IsNullOrWhiteSpace(Input))
                return false;

            foreach (var value in Input.Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                var values = value.Trim().Split(":-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (values.Length > 2 || values.Length == 0)
                    return false;

                switch (values.Length)
                {
                    case 2:
                        if (!int.TryParse(values[0], out var lower))
                            return false;

                        if (!int.TryParse(values[1], out var upper))
                            return false;

                        if (lower > upper)
                            return false;

                        AddRange(lower, upper);
                        break;
                    case 1:
                        if (!int.TryParse(values[0], out var n))
                            return false;

                        Add(n);

                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Same format as TryAddRanges. If a part fails, the removals before it still apply.
        /// </summary>
        public bool TryRemoveRanges(string Input)
        {
            if (string.IsNullOrWhiteSpace(Input))
                return false;

            foreach (var value in Input.Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                var values = value.Trim().Split(":-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (values.Length > 2 || values.Length == 0)
                    return false;

                switch (values.Length)
                {
                    case 2:
                        if (!int.TryParse(values[0], out var lower))
                            return false;

                        if (!int.TryParse(values[1], out var upper))
                            return false;

                        if (lower > upper)
                            return false;

                        RemoveRange(lower, upper);
                        break;
                    case 1:
                        if (!int.TryParse(values[0], out var n))
                            return false;

                        Remove(n);

                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses into a fresh instance, so on failure nothing partial is returned and result stays
        /// null.
        /// </summary>
        public static bool TryParse(string s, out SparseRange result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(s))
                return false;
            var ret = new SparseRange();
            if (!ret.TryAddRanges(s))
                return false;

            result = ret;

            return true;
        }

        /// <summary>
        ///     Add all ranges from another SparseRange
        /// </summary>
        /// <param name="other"></param>
        public void AddRanges(SparseRange other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Add skips numbers already present, so overlapping sets merge without duplicates.
            other.ForEach(Add);
        }

        /// <summary>
        ///     Remove all the given numbers from this range
        /// </summary>
        /// <param name="ToRemove"></param>
        public void RemoveAll(IEnumerable<int> ToRemove)
        {
            // Compacts in place: kept items shift down in order and the tail is cut in one
            // RemoveRange. ToRemove.Contains runs once per stored item, so a lazy sequence is
            // enumerated again each time.
            var j = 0;
            var count = Ranges.Count;
            for (var i = 0; i < count; i++)
            {
                var item = Ranges[i];
                if (!ToRemove.Contains(item))
                {
                    if (j != i)
                        Ranges[j] = item;
                    j++;
                }
            }

            if (j < count)
            {
                Ranges.RemoveRange(j, count - j);
            }
        }

        public bool Contains(int Number) =>
            Ranges.Contains(Number);

        /// <summary>
        /// Finds (if possible) the next number in the range given a number as a starting point
        /// </summary>
        /// <param name="Start">The number from which to look for the next</param>
        /// <returns>The next number if there is one, otherwise -1</returns>
        public int Next(int Start)
        {
            // For {2,5,9}: Next(5) is 9, Next(6) is 9, and Next(9) is -1.
            var idx = Ranges.BinarySearch(Start);
            if (idx >= 0) // Found the number in the range
            {
                if (idx < Ranges.Count - 1) // There is a spot for us in the list?
                    return Ranges[idx + 1];
            }
            else // Not found; the complement is the index of the next larger number
            {
                idx = ~idx;
                if (idx < Ranges.Count)
                    return Ranges[idx];
            }

            return -1;
        }

        public IEnumerator<int> GetEnumerator() =>
            Ranges.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Generate the string representation of this set of ranges
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses ':' inside a run and ';' between parts, so {1,2,3,7} becomes "1:3;7", which
            // TryParse reads back.
            if (!Ranges.Any())
                return string.Empty;

            var sb = new StringBuilder();
            int rangeStart = Ranges[0];               // save the first number of the range
            for (int i = 0; i < Ranges.Count; i++)    // iterate over each item
            {
                int val = Ranges[i];

                // A number closes a run when its successor is not in the set.
                if (!Ranges.Contains(val + 1)) // if this number is NOT the lead-in of a sequence
                {
                    if (val - rangeStart > 0) // that spans more than a single number
                    {
                        sb.Append($"{rangeStart}:{val}");
                    }
                    else
                    {
                        sb.Append(val);
                    }

                    // append the ; if there's another in the list
                    if (i < Ranges.Count - 1)
                    {
                        sb.Append(';');
                        // The next run begins at the following stored number.
                        rangeStart = Ranges[i + 1];
                    }
                }
            }

            return sb.ToString();
        }
    }
}
