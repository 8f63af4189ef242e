using Independentsoft.Pst;
using System;

    /// <summary>
    /// <para>Holds an integer code together with an auxiliary ranking key.</para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// Equality, hashing and the string representation depend on the code only.
    /// </para>
    /// </remarks>
    internal sealed class CodedItem {
      private int _value;
      private readonly int _num;
      
      /// <summary>
      /// Creates a new CodedItem instance with the specified code and ranking key.
      /// </summary>
      /// <param name="value">Int32 code value.</param>
      /// <param name="num">A number used for sorting the entity values (just an additional auxiliary key)</param>
      public CodedItem(int value, int num) {
        SetCode(value);
        // The rank is fixed at construction; only the code can change afterwards.
        _num = num;
      }

      /// <summary>
      /// Gets the code.
      /// </summary>
      /// <returns>The code.</returns>
      public int GetCode() {
        return _value;
      }

      /// <summary>
      /// Sets the code.
      /// </summary>
      /// <param name="value">Int32 code value.</param>
      public void SetCode(int value) {
        _value = value;
      }

      /// <summary>
      /// Gets the auxiliary key used when sorting entry lists of this type
      /// </summary>
      /// <returns>The integer key value</returns>
      public int GetRank() {
        return _num;
      }

      /// <summary>
      /// Determines whether this instance and a specified object, which must also be a <see cref="CodedItem"/> object, have the same value.
      /// </summary>
      /// <param name="value">Object instance which is a <see cref="CodedItem"/> Object.</param>
      /// <returns>True if this object and obj are equal, False otherwise.</returns>
      public override bool Equals(Object value) {
        // The as cast gives null both for a null argument and for any other type, so both cases
        // return false.
        CodedItem obj = value as CodedItem;
        if (ReferenceEquals(obj, null))
          return false;

        return EqualsCode(obj);
      }

      /// <summary>
      /// Determines whether this instance and a specified <see cref="CodedItem"/> object have the same code.
      /// </summary>
      /// <param name="mPT">A <see cref="CodedItem"/> value.</param>
      /// <returns>True if the GetCode() values of both instances are the same, False otherwise.</returns>
      public bool EqualsCode(CodedItem mPT) {
        // mPT must not be null. Equals and == both filter out null before calling here. The rank
        // is ignored, so (7, 2) equals (7, 3).
        return mPT.GetCode() == GetCode();
      }

      /// <summary>
      /// Determines whether two specified <see cref="CodedItem"/> objects have the same value.
      /// </summary>
      /// <param name="a">A <see cref="CodedItem"/> value.</param>
      /// <param name="b">A <see cref="CodedItem"/> value.</param>
      /// <returns>True if the GetCode() values of a and b are the same, False otherwise.</returns>
      public static bool operator ==(CodedItem a, CodedItem b) {
        // The same reference, including both being null, counts as equal before any member is
        // touched.
        if (ReferenceEquals(a, b))
          return true;
        // Only one side can be null here, and EqualsCode would dereference it.
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
          return false;

        return a.EqualsCode(b);
      }

      /// <summary>
      /// Determines whether two specified <see cref="CodedItem"/> objects have different values.
      /// </summary>
      /// <param name="a">A <see cref="CodedItem"/> value.</param>
      /// <param name="b">A <see cref="CodedItem"/> value.</param>
      /// <returns>True if the GetCode() values of a and b are different, False otherwise.</returns>
      public static bool operator !=(CodedItem a, CodedItem b) {
        // Defined through == so both operators treat null the same way.
        return !(a == b);
      }

      /// <summary>
      /// Returns the hash code for this instance.
      /// </summary>
      /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
      public override int GetHashCode() {
        // The hash uses the code alone so it agrees with Equals. For example, (5, 1) and (5, 9)
        // are equal and must hash alike.
        return GetCode().GetHashCode();
      }

      /// <summary>
      /// Converts the value of this instance to its equivalent string representation.
      /// </summary>
      /// <returns>A string representation of the code of this instance.</returns>
      public override string ToString () {
        // Shows the code only, so (42, 3) prints as 42.
        return GetCode().ToString();
      }
    }
