/*
 * A half-open span from Location up to End, used for text and child positions, with tests for
 * containment, intersection and merging; Length 0 is an empty span.
 */
using System;
using ELLEDEX.Constant.Enums;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 文本/子节点范围（起始位置 + 长度），值类型：复制后修改不影响原值。
    /// </summary>
    public struct Range
    {
        public int Location { get; set; }

        public int Length { get; set; }

        /// <summary>
        /// 结束位置（不含）
        /// </summary>
        [JsonIgnore]
        public int End => Location + Length;

        public Range(int location, int length)
        {
            Location = location;
            Length = length;
        }

        /// <summary>
        /// 由起止位置创建范围
        /// </summary>
        public static Range NewRange(int start, int end)
        {
            // NewRange(3, 7) gives {3, 4}.
            return new Range(start, end - start);
        }

        public int MaxRange()
        {
            return End;
        }

        public bool ContainLocation(int location)
        {
            // End is excluded: {2, 3} contains 2, 3 and 4, and an empty range contains nothing.
            return location >= Location && location < End;
        }

        public bool ContainsRange(Range range)
        {
            // An empty range at either edge counts as contained.
            return range.Location >= Location && range.End <= End;
        }

        /// <summary>
        /// 两个范围是否有重叠部分
        /// </summary>
        public bool IntersectWithRange(Range range)
        {
            // Touching spans do not overlap: {0, 2} and {2, 3} give false.
            return range.Location < End && Location < range.End;
        }

        /// <summary>
        /// 两个范围的交集，无交集时长度为0
        /// </summary>
        public Range IntersectRangeWithRange(Range range)
        {
            int start = Math.Max(Location, range.Location);
            int end = Math.Min(End, range.End);
            // {0, 5} and {3, 4} give {3, 2}; with no overlap, the result starts at the later
            // Location.
            return end > start ? NewRange(start, end) : new Range(start, 0);
        }

        /// <summary>
        /// 并入另一个范围（空范围不计），修改自身并返回结果
        /// </summary>
        public Range Add(Range range)
        {
            if (range.Length > 0)
            {
                if (Length <= 0)
                {
                    this = range;
                }
                else
                {
                    // Covers any gap as well: {2, 3} merged with {8, 2} gives {2, 8}.
                    this = NewRange(Math.Min(Location, range.Location), Math.Max(End, range.End));
                }
            }
            // Called on a copy, such as one read from a property, only the copy changes.
            return this;
        }

        /// <summary>
        /// range 落在本范围内的位置关系；不在本范围内时为 0
        /// </summary>
        public RangeRelation rangeRelation(Range range)
        {
            // Checked first, so an identical range is Equal rather than LeftEqual.
            if (range.Location == Location && range.Length == Length)
            {
                return RangeRelation.Equal;
            }
            if (range.Location < Location || range.End > End)
            {
                return 0;
            }
            if (range.Location == Location)
            {
                return RangeRelation.LeftEqual;
            }
            // Within {2, 6}: {2, 3} is LeftEqual, {5, 3} is RightEqual and {3, 2} is In.
            return range.End == End ? RangeRelation.RightEqual : RangeRelation.In;
        }

        public static RangeRelation GetRangeRelation(Range range, Range other)
        {
            // Places other against range, so the argument order matters.
            return range.rangeRelation(other);
        }

        public bool Equals(Range range)
        {
            return Location == range.Location && Length == range.Length;
        }

        public override string ToString()
        {
            // Prints as {3, 4}.
            return "{" + Location + ", " + Length + "}";
        }
    }
}
