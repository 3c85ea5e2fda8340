namespace Brimeto.PacificBay.Core
{
	public class Pair<T1, T2>
	{
		public Pair(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}

		public T1 First { get; set; }

		public T2 Second { get; set; }
	}
}

namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// Creates a <see cref="Pair{T1, T2}"/> with its type arguments taken from the values.
	/// </summary>
	public static class Pair
	{
		public static Pair<T1, T2> Create<T1, T2>(T1 first, T2 second)
		{
			return new Pair<T1, T2>(first, second);
		}
	}
}
