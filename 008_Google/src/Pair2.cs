/*
 * An immutable generic pair with value equality. Equals compares both components with each type's
 * default equality comparer, and GetHashCode mixes both component hashes. Two pairs with equal
 * components therefore act as the same key in a dictionary or set.
 */
using System.Collections.Generic;

internal sealed class Pair2<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 first;
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[System.Diagnostics.DebuggerHidden]
	public Pair2(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 GetFirst()
	{
		return this.first;
	}

	public T1 GetSecond()
	{
		return this.second;
	}

	[System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		// as yields null for null, for any other type and for a Pair2 with different type
		// arguments, so Equals returns false in each of those cases.
		var castObj = obj as Pair2<T0, T1>;
		return castObj != null &&
				EqualityComparer<T0>.Default.Equals(this.first, castObj.first) &&
				EqualityComparer<T1>.Default.Equals(this.second, castObj.second);
	}

	[System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		return (-2039462260 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 +
				EqualityComparer<T1>.Default.GetHashCode(this.second);
	}

	[System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		return string.Format(null, StringResolver.GetString(1460010969), new object[] { this.first?.ToString(), this.second?.ToString() });
	}
}
