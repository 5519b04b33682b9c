/*
 * Holds an immutable half-open date interval, from a start that belongs to it up to an end that
 * does not, with value equality so two ranges with the same bounds compare and hash alike.
 */
using System;

namespace TaskManager.ReadModel
{
   public readonly struct DatesRange: IEquatable<DatesRange>
   {
      /// <summary>
      /// The constructor stores both bounds as given and does not check that the start comes before
      /// the end.
      /// </summary>
      public DatesRange (DateTime fromInclusive, DateTime toExclusive)
      {
         FromInclusive = fromInclusive;
         ToExclusive   = toExclusive;
      }

      /// <summary>
      /// The start of the date interval. Inclusive.
      /// </summary>
      public DateTime FromInclusive { get; }

      /// <summary>
      /// The end of the date interval. Exclusive.
      /// </summary>
      public DateTime ToExclusive { get; }

      public bool Equals (DatesRange other) => FromInclusive.Equals(other.FromInclusive) && ToExclusive.Equals(other.ToExclusive);

      public override bool Equals (object? obj) => obj is DatesRange other && Equals(other);

      public override int GetHashCode() => HashCode.Combine(FromInclusive, ToExclusive);

      public static bool operator == (DatesRange left, DatesRange right) => left.Equals(right);

      public static bool operator != (DatesRange left, DatesRange right) => !left.Equals(right);

      public override string ToString() => $"FromInclusive='{FromInclusive:O}', ToInclusive='{ToExclusive:O}'";
   }
}
