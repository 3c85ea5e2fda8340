/// <summary>
/// Computes a 32-bit FNV-1a hash over a string's UTF-16 chars, returning zero for null.
/// </summary>
internal sealed class Fnv1aHasher
{
	internal static uint ComputeHash(string value)
	{
		uint hash = 0U;
		if (value != null)
		{
			// The FNV offset basis.
			hash = 2166136261U;
			int i = 0;
			while (i < value.Length)
			{
				hash = (value[i] ^ hash) * 16777619U;
				i++;
			}
		}
		return hash;
	}
}
